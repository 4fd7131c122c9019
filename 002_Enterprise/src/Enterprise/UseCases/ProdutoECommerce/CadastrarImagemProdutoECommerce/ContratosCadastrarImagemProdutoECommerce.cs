/*
 * Result contract of the product image upload, holding the converted image or null.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public record CadastrarImagemProdutoECommerceOutput
    {
        public ImagemProdutoECommerceOutput? Imagem { get; set; }
    }
}
