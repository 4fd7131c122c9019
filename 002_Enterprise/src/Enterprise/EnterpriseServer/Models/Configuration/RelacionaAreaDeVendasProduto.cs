/*
 * Flat data holder with no logic that combines product codes, prices and percentages with the
 * integer keys OidAreaDeVenda and OidFornecedor. The nullable decimals and the nullable date let
 * "not filled" differ from zero, while the two Oid keys default to zero.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaAreaDeVendasProduto
    {
        public string ClasseDoProduto { get; set; }
        public string CodigoInterno { get; set; }
        public string CodigoProduto { get; set; }
        public DateTime? DataUtimoReajuste { get; set; }
        public string Descricao { get; set; }
        public int Id { get; set; }
        public decimal? MargemDeLucro { get; set; }
        /// <summary>
        /// Markup and MargemDeLucro are stored independently; nothing here keeps them consistent
        /// with each other or with the prices.
        /// </summary>
        public decimal? Markup { get; set; }
        public int OidAreaDeVenda { get; set; }
        public int OidFornecedor { get; set; }
        public decimal? PercentualComissaoDeVenda { get; set; }
        public decimal? PercentualDescontoMaximo { get; set; }
        public decimal? PrecoVenda1 { get; set; }
        public decimal? PrecoVenda2 { get; set; }
        public string Status { get; set; }
        public string Unidade1 { get; set; }
        public string Unidade2 { get; set; }
    }
}
