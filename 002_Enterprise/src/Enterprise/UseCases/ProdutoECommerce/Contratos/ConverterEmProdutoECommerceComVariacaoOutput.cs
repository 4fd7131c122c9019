/*
 * Output contract that carries the converted e-commerce product back to the caller.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public record ConverterEmProdutoECommerceComVariacaoOutput
    {
        public ProdutoECommerceOutput ProdutoECommerce { get; set; }
    }
}
