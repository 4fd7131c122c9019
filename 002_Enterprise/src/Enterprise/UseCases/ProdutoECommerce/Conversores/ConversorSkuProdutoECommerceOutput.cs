using Enterprise.Models;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Contratos.Mapeamentos;

namespace Enterprise.UseCases.ProdutoECommerce.Conversores
{
    /// <summary>
    /// Converte a variação (SKU) do produto do e-commerce no contrato de saída completo.
    /// </summary>
    public class ConversorSkuProdutoECommerceOutput
    {
        public VariacaoProdutoECommerceCompletoOutput Converter(SkuProdutoECommerce skuProdutoECommerce)
        {
            if (skuProdutoECommerce == null)
                return null;

            return new ProdutoECommerceOutputMappingProfile()
                .ObterProdutoECommerceOutputProfile()
                .Map<VariacaoProdutoECommerceCompletoOutput>(skuProdutoECommerce);
        }
    }
}
