/*
 * Electronic invoice event kinds fixed to integers; five run consecutively from 41708 to 41712,
 * while FornecimentoNaoRealizadoComPagamentoAntecipado jumps to 41860.
 */
namespace Enterprise
{
    public enum TipoEventoNotaFiscalEletronica
    {
        ItemConsumoPessoal = 41708,
        AtualizacaoDataPrevisaoEntrega = 41709,
        ItemImobilizado = 41710,
        PerecimentoTransporteContratadoFornecedor = 41711,
        PerecimentoTransporteContratadoAdquirente = 41712,
        FornecimentoNaoRealizadoComPagamentoAntecipado = 41860
    }
}
