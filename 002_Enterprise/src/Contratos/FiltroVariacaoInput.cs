using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Filtro Variação Input
    /// </summary>
    public record FiltroVariacaoInput
    {
        /// <summary>
        /// Id do produto eCommerce
        /// </summary>
        [Required]
        public int IdProdutoECommerce { get; set; }

        /// <summary>
        /// Id da variação no eCommerce
        /// </summary>
        [Required]
        public int IdVariacao { get; set; }
    }
}
