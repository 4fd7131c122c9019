/*
 * Wraps one e-commerce product output as the single-product lookup result; the value is null when
 * no product matches.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce;
public record ObterProdutoECommerceOutput
{
    public ProdutoECommerceOutput ProdutoECommerce { get; set; }
}
