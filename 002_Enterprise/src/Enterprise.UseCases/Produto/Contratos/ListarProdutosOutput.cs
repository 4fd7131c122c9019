/*
 * Output of the product listing, a list of product rows.
 */
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto
{
    public class ListarProdutosOutput
    {
        public List<ProdutosListarOutput> Produtos { get; set; }
    }
}
