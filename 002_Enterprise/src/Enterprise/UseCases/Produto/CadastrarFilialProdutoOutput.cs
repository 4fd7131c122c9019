/*
 * Response that wraps the newly registered product-branch record in its output contract.
 */
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto
{
    public record CadastrarFilialProdutoOutput
    {
        public ItemFilialEstoqueOutput FilialProduto { get; set; }
    }
}
