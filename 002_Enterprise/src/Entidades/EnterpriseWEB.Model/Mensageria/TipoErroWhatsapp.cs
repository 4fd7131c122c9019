/*
 * Error kinds implicitly numbered 0 to 4, with MENSAGEM_PENDENTE as the default.
 */
namespace Enterprise
{
    public enum TipoErroWhatsapp
    {
        MENSAGEM_PENDENTE,
        VERIFICACAO_CONFLITANTE,
        MESAGEM_NAO_ENVIADA,
        MENSAGEM_ENVIADA_PARCIALMENTE,
        ERRO_INESPERADO
    }
}
