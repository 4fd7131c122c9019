namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Dados para alterar a referência principal de um produto do e-commerce (PATCH /api/ProdutosECommerce/{id}/alterarReferencia).
    /// </summary>
    public record AlterarReferenciaPrincipalInput
    {
        /// <summary>
        /// Plataforma do e-commerce (somente Ideris).
        /// </summary>
        public int OidPlataforma { get; set; }

        /// <summary>
        /// Nova referência principal do produto.
        /// </summary>
        public string Referencia { get; set; }

        /// <summary>
        /// Quando informado, altera a indicação de produto integrado ao site.
        /// </summary>
        public bool? IntegradoSite { get; set; }
    }
}
