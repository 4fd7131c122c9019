namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Listar Variações por Produto eCommerce com filtros
    /// </summary>
    public record ListarVariacoesProdutosECommerceInput
    {
        /// <summary>
        /// Código do produto do Erp do Enterprise
        /// </summary>
        public string? CodigoProdutoErp { get; set; }

        /// <summary>
        /// Referência do produto de eCommerce
        /// </summary>
        public string? Referencia { get; set; }

        /// <summary>
        /// OID da plataforma de eCommerce
        /// </summary>
        public int? OidPlataforma { get; set; }

        /// <summary>
        /// Considerar os produtos de eCommerce que estão desativados no Integrador?
        /// </summary>
        public bool? ConsiderarDesativados { get; set; }

        /// <summary>
        /// Se informado trás produtos de eCommerce que tem o status da categoria
        /// </summary>
        public int? OidStatusCatalogo { get; set; }

        /// <summary>
        /// Se informado trás produtos de eCommerce que tem o codigo da categoria
        /// </summary>
        public int? CodigoCatalogo { get; set; }

        /// <summary>
        /// Se informado trás produtos variacoes eCommerce que tem o no site
        /// </summary>
        public bool? IntegradoSite { get; set; }

        /// <summary>
        /// Tamanho da página dos dados paginados
        /// </summary>
        public int TamanhoPagina { get; set; }

        /// <summary>
        /// Número da página dos dados paginados
        /// </summary>
        public int NumeroPagina { get; set; }
    }
}
