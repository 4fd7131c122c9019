/*
 * Plain data class with no behaviour: an integer Id, a branch string and a date range, a product
 * code, paired exit and entry order numbers, items and nullable reversal quantities, plus a
 * nullable credit reversal amount.
 */
using System;

namespace Enterprise.Models
{
    public class ApuracaoCdNaoVinculado
    {
        public int Id { get; set; }
        public string Filial { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public string CodigoProduto { get; set; }
        public int? NumeroDeOrdemSaida { get; set; }
        public string ItemSaida { get; set; }
        public decimal? QuantidadeEstornoSaida { get; set; }
        public int? NumeroDeOrdemEntrada { get; set; }
        public string ItemEntrada { get; set; }
        public decimal? QuantidadeEstornoEntrada { get; set; }
        public decimal? EstornoCredito { get; set; }
    }
}
