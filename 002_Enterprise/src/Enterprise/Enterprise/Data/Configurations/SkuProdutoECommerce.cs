/*
 * Holds one e-commerce SKU as plain properties without logic. Dimensions and weights come in
 * declared and Real pairs, and offers have optional start and end dates. The platform and product
 * appear both as object references and as nullable ids; these are separate auto-properties, so
 * setting one leaves the other unchanged here.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class SkuProdutoECommerce
    {
        public decimal? Altura { get; set; }
        public decimal? AlturaReal { get; set; }
        public int? Codigo { get; set; }
        public int? CodigoCatalogo { get; set; }
        public string CodigoEan { get; set; }
        public string CodigoProduto { get; set; }
        public decimal? Comprimento { get; set; }
        public decimal? ComprimentoReal { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DataAtualizacaoCadastro { get; set; }
        public bool? Desativado { get; set; }
        public bool? EstoqueInfinito { get; set; }
        public DateTime? FimOferta { get; set; }
        public int Id { get; set; }
        public DateTime? InicioOferta { get; set; }
        public bool? IntegradoSite { get; set; }
        public bool? Kit { get; set; }
        public decimal? Largura { get; set; }
        public decimal? LarguraReal { get; set; }
        public string ModalidadeFrete { get; set; }
        /// <summary>
        /// Unlike the measures around it, this is not nullable, so an unset multiplier is 0.
        /// </summary>
        public decimal MultiplicadorUnidade { get; set; }
        public string Nome { get; set; }
        public int? OidStatusCatalogo { get; set; }
        public decimal? PercentualAcrescimoPrecoLista { get; set; }
        public decimal? PesoCubico { get; set; }
        public decimal? PesoKilos { get; set; }
        public decimal? PesoRealKilos { get; set; }
        public PlataformaECommerce PlataformaECommerce { get; set; }
        public int? PlataformaECommerceOid { get; set; }
        public decimal? Preco { get; set; }
        public decimal? PrecoDeLista { get; set; }
        public ProdutoECommerce ProdutoECommerce { get; set; }
        public int? ProdutoECommerceId { get; set; }
        public bool ProdutoSemVariacao { get; set; }
        public string Referencia { get; set; }
        public string Unidade { get; set; }
        public string Variacao1 { get; set; }
        public string Variacao2 { get; set; }
    }
}
