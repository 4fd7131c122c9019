
/*
 * Tracking states fixed to scattered integers and listed alphabetically rather than numerically;
 * Indeterminado is 7 and no member is 0, so default(TipoAcompanhamento) is unnamed.
 */
namespace Enterprise
{
    public enum TipoAcompanhamento
    {
        AguardandoEnvio = 23134,
        Aprovar = 38442,
        Bloqueado = 2157,
        ENVIADO_ALERTA_POR_EMAIL_PELA_FALTA_DE_AUTORIZACAO_CP = 37560,
        Gerado_pelo_WEB_Autorizacao_de_Pagamento = 37559,
        Indeterminado = 7,
        Liberado = 2158,
        NotaDeCredito = 15932,
        OrdemNaoAprovada = 30822,
        Vistar = 38441
    }
}
