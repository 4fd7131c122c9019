/*
 * Cost rejection states implicitly 0 to 2; AguardandoAnalise is the default.
 */
namespace Enterprise
{
    public enum SituacaoRejeicaoCustoOnline
    {
        AguardandoAnalise,
        EnviadoParaReprocessamento,
        DispensadoRecalculo
    }
}
