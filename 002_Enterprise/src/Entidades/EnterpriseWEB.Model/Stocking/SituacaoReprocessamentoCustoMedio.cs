/*
 * Reprocessing states 0 to 3; INICIADO is the default zero value.
 */
namespace Enterprise
{
    public enum SituacaoReprocessamentoCustoMedio
    {
        INICIADO = 0,
        CONCLUIDO_COM_SUCESSO = 1,
        CONCLUIDO_COM_ERRO = 2,
        LIBERADO_BLOQUEIO_NOTAS = 3,
    }
}
