

/*
 * Integration states fixed between 38618 and 38682, except ExcluidoComSucesso at 39849, which is
 * declared between Excluido and Cancelado.
 */
namespace Enterprise
{
    public enum SituacaoIntegracaoSistema
    {
        PendenteEnvio = 38618,
        Enviado = 38619,
        ProcessadoComSucesso = 38620,
        ProcessadoComErro = 38621,
        Excluido = 38680,
        ExcluidoComSucesso = 39849,
        Cancelado = 38681,
        Resolvido = 38682
    }
}
