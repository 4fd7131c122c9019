/*
 * Carries the filters and paging values for an accounts-payable search: a document number, start
 * and end dates for due, issue and arrival, an amount, and branch ids.
 */
namespace Enterprise.UseCases.Financeiro.Pagar
{
    public record ListarContasAPagarParaPesquisaInput
    {
        public string? Numero { get; set; }
        public DateTime? VencimentoInicial { get; set; }
        public DateTime? VencimentoFinal { get; set; }
        public DateTime? EmissaoInicial { get; set; }
        public DateTime? EmissaoFinal { get; set; }
        public DateTime? ChegadaInicial { get; set; }
        public DateTime? ChegadaFinal { get; set; }
        /// <summary>
        /// Valor is not nullable, so it is 0 when unset.
        /// </summary>
        public decimal Valor { get; set; }
        public int[]? FilialOid { get; set; }
        public int? NumeroPagina { get; set; }
        public int? TamanhoPagina { get; set; }
        public DateTime? DataHoraConsulta { get; set; }
    }
}
