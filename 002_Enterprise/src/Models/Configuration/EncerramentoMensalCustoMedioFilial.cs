/*
 * Data class for the monthly average-cost closing per branch and product, identified by Ano and
 * Mes, with the same average figures as the daily closing.
 */
namespace Enterprise.Models
{
    public class EncerramentoMensalCustoMedioFilial
    {
        public int Ano { get; set; }
        public int Mes { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        /// <summary>
        /// Only CustoMedioUnitario and the tax averages are nullable. IcmsMedioUnitario, the
        /// second-currency cost and SaldoEstoque always hold a value.
        /// </summary>
        public decimal? CustoMedioUnitario { get; set; }
        public decimal IcmsMedioUnitario { get; set; }
        public decimal CustoMedioUnitarioSegundaMoeda { get; set; }
        public decimal SaldoEstoque { get; set; }
        public decimal? CreditoIcmsMedio { get; set; }
        public decimal? STMedia { get; set; }
        public decimal? PISMedio { get; set; }
        public decimal? COFINSMedio { get; set; }
        public decimal? BaseSTMedia { get; set; }
        public decimal? ICMSOperacaoMedio { get; set; }
    }
}
