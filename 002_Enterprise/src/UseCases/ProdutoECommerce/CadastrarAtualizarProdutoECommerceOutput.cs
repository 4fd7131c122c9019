/*
 * Result record holding one settable ProdutoECommerceOutput, null until assigned.
 */
using Enterprise.UseCases.ProdutoECommerce.Contratos;

namespace Enterprise.UseCases.ProdutoECommerce;

public record CadastrarAtualizarProdutoECommerceOutput
{
    public ProdutoECommerceOutput ProdutoECommerce { get; set; }
}
