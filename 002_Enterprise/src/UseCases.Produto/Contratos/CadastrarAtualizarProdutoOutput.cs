using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Contrato de saída do usecase CadastrarAtualizarProduto.
    /// </summary>
    public record CadastrarAtualizarProdutoOutput
    {
        /// <summary>
        /// Retorna as informações do produto.
        /// </summary>
        public ProdutoOutput Produto { get; set; }
    }
}
