using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// DeletarVariacaoInput
    /// </summary>
    public record DeletarVariacaoInput
    {
        /// <summary>
        /// Id do Produto de Ecommerce
        /// </summary>
        [Required]
        public int IdProdutoECommerce { get; set; }

        /// <summary>
        /// Id da variação, não dever passar no corpo da requisição
        /// </summary>
        [Required]
        public int IdVaricao { get; set; }
    }
}
