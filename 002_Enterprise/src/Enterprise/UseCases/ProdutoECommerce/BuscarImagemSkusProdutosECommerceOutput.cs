/*
 * Wraps the list of converted images returned by a variation image lookup.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public record BuscarImagemSkusProdutosECommerceOutput
    {
        public List<ImagemProdutoECommerceOutput> Imagens { get; set; }
    }
}
