using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Input do Delete Imagem Variacao
    /// </summary>
    public record DeletarImagemVariacaoInput
    {
        /// <summary>
        /// Id do produto de ecommerce
        /// </summary>
        [Required]
        public int ProdutoECommerceId { get; set; }

        /// <summary>
        /// Id do sku do produto de ecommerce
        /// </summary>
        [Required]
        public int SkuProdutoECommerceId { get; set; }

        /// <summary>
        /// Id da imagem
        /// </summary>
        [Required]
        public int Id { get; set; }
    }
}
