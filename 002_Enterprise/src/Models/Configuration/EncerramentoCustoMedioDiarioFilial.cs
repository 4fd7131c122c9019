/*
 * Data class for daily average-cost closing figures per branch and product: stock balance, average
 * unit cost, and ICMS credit, ST, PIS, COFINS, ST base and ICMS operation averages.
 */
using System;

namespace Enterprise.Models
{
    public class EncerramentoCustoMedioDiarioFilial
    {
        public int Id { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public DateTime? Data { get; set; }
        public decimal? CustoMedioUnitario { get; set; }
        /// <summary>
        /// IcmsMedioUnitario and CustoMedioUnitarioSegundaMoeda are strings here, while the monthly
        /// closing class holds them as decimal.
        /// </summary>
        public string IcmsMedioUnitario { get; set; }
        public string CustoMedioUnitarioSegundaMoeda { get; set; }
        public decimal SaldoEstoque { get; set; }
        public decimal? CreditoIcmsMedio { get; set; }
        public decimal? STMedia { get; set; }
        public decimal? PISMedio { get; set; }
        public decimal? COFINSMedio { get; set; }
        public decimal? BaseSTMedia { get; set; }
        public decimal? ICMSOperacaoMedio { get; set; }
    }
}
