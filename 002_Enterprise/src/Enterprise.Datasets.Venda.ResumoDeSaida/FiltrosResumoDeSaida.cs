/*
 * Holds the optional filter settings for an exit (sales) summary as one mutable record, with every
 * member nullable and left null until a caller sets it.
 */
using System;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    /// <summary>
    /// Record equality compares each property by value, except the four array lists, which match
    /// only when both sides hold the same array instance; a with-copy likewise shares those arrays.
    /// </summary>
    public record FiltrosResumoDeSaida
    {
        /// <summary>
        /// Nothing here checks that DataInicial precedes DataFinal, and either may stay null.
        /// </summary>
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        /// <summary>
        /// Each Condicao-prefixed string sits beside a same-named value string, and both are free
        /// text with no allowed values enforced here.
        /// </summary>
        public string? CondicaoNotasIntegradasComFaturamento { get; set; }
        public string? NotasIntegradasComFaturamento { get; set; }
        public string? CondicaoNotasFiscaisDeVenda { get; set; }
        public string? NotasFiscaisDeVenda { get; set; }
        public string? CondicaoConsiderarFreteNoValorDaVenda { get; set; }
        public string? ConsiderarFreteNoValorDaVenda { get; set; }
        public string? CondicaoUtilizaCustoDaUltimaPesquisa { get; set; }
        public string? UtilizaCustoDaUltimaPesquisa { get; set; }
        public string? CondicaoExcluirNotaDeServico { get; set; }
        public string? ExcluirNotaDeServico { get; set; }
        public string? CondicaoConsiderarValorDeIpi { get; set; }
        public string? ConsiderarValorDeIpi { get; set; }
        public string? CondicaoConsiderarValorDeSt { get; set; }
        public string? ConsiderarValorDeSt { get; set; }
        public string? CondicaoDeduzirCancelamentoNaVendaLiquida { get; set; }
        public string? DeduzirCancelamentoNaVendaLiquida { get; set; }
        public string? CondicaoAnaliticoOuSintetico { get; set; }
        public string? AnaliticoOuSintetico { get; set; }
        public string? CondicaoOrdemAlfabeticaOuValorLiquido { get; set; }
        public string? OrdemAlfabeticaOuValorLiquido { get; set; }
        public string? CondicaoGerarPlanilhaExcel { get; set; }
        public string? GerarPlanilhaExcel { get; set; }
        public string? CondicaoAcrescentarClienteDaNfPedido { get; set; }
        public string? AcrescentarClienteDaNfPedido { get; set; }
        /// <summary>
        /// Codes are kept as strings while ListaOidCliente holds integers; an empty array and null
        /// remain distinct states.
        /// </summary>
        public string[]? ListaCodigoVendedor { get; set; }
        public int[]? ListaOidCliente { get; set; }
        public string[]? ListaHierarquiaNumeroTPO { get; set; }
        public string[]? ListaCodigoFilial { get; set; }
    }
}
