/*
 * Turns an e-commerce product and its SKUs into ProdutoECommerceOutput. The product goes through
 * the mapping profile, and each SKU becomes one entry in Variacoes. The two image methods copy the
 * same four fields from product images and SKU images into the same image output type.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Contratos.Mapeamentos;

namespace Enterprise.UseCases.ProdutoECommerce.Conversores
{
    /// <summary>
    /// Converte o produto do e-commerce (com suas variações/SKUs) e as suas imagens nos contratos de saída.
    /// </summary>
    public class ConversorProdutoECommerceOutput
    {
        /// <param name="produtoECommerce">Produto do e-commerce.</param>
        /// <param name="skusProdutoECommerce">SKUs (variações) do produto.</param>
        public ProdutoECommerceOutput Converter(Models.ProdutoECommerce produtoECommerce, List<SkuProdutoECommerce> skusProdutoECommerce)
        {
            if (produtoECommerce == null)
                return null;

            // A new mapper is built from the profile on every call.
            var mapper = new ProdutoECommerceOutputMappingProfile().ObterProdutoECommerceOutputProfile();

            var output = mapper.Map<ProdutoECommerceOutput>(produtoECommerce);

            // A null SKU list gives an empty Variacoes list, not null. Otherwise there is one
            // variation per SKU, in list order.
            output.Variacoes = (skusProdutoECommerce ?? new List<SkuProdutoECommerce>())
                .Select(sku => mapper.Map<VariacaoProdutoCommerceOutput>(sku))
                .ToList();

            return output;
        }

        public ImagemProdutoECommerceOutput ConverterObjetoImagemProdutoEmImagemProdutoECommerceOutput(ImagemProdutoEcommerce imagem)
        {
            if (imagem == null)
                return null;

            // Copied field by field, with no trimming.
            return new ImagemProdutoECommerceOutput
            {
                Id = imagem.Id,
                Ordem = imagem.Ordem,
                UrlImagemCatalogo = imagem.UrlImagemCatalogo,
                Imagem = imagem.Imagem
            };
        }

        public ImagemProdutoECommerceOutput ConverterObjetoImagemSkuProdutoEmImagemProdutoECommerceOutput(ImagemSkuProdutoEcommerce imagem)
        {
            if (imagem == null)
                return null;

            // SKU images use the same output type as product images, so callers cannot tell them
            // apart by type.
            return new ImagemProdutoECommerceOutput
            {
                Id = imagem.Id,
                Ordem = imagem.Ordem,
                UrlImagemCatalogo = imagem.UrlImagemCatalogo,
                Imagem = imagem.Imagem
            };
        }
    }
}
