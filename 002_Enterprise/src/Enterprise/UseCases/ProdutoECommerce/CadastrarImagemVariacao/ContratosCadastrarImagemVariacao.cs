/*
 * Result contract of the variation image upload, reusing the product image output shape.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public record CadastrarImagemSkuProdutoECommerceOutput
    {
        public ImagemProdutoECommerceOutput? Imagem { get; set; }
    }
}
