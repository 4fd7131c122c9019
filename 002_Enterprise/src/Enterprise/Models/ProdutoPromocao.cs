/*
 * Product entry in a promotion, tied to it by OidPromocao. It has two external codes, regular and
 * alternate prices, discount values, offered, reserved, sold and wholesale quantities, and its
 * promotion lots.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoPromocao
    {
        public int Oid { get; set; }
        public int OidPromocao { get; set; }
        public string CodigoExterno1 { get; set; }
        public string CodigoExterno2 { get; set; }
        public decimal Preco { get; set; }
        public decimal Desconto { get; set; }
        public decimal Preco2 { get; set; }
        public string EmiteNF { get; set; }
        public string Observacao { get; set; }
        public int AreaVenda { get; set; }
        /// <summary>
        /// The quantity fields and PrecoAtacado are nullable, so null stays distinct from zero.
        /// </summary>
        public decimal? QuantidadeOfertada { get; set; }
        public decimal? QuantidadeReservada { get; set; }
        public decimal? QuantidadeVendida { get; set; }
        public decimal? QuantidadeAtacado { get; set; }
        public decimal? PrecoAtacado { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal PercDescAtacado { get; set; }
        public bool? PermiteDesconto { get; set; }
        /// <summary>
        /// LotesPromocao has no initializer, so it is null until assigned.
        /// </summary>
        public List<LotePromocao> LotesPromocao { get; set; }
    }
}
