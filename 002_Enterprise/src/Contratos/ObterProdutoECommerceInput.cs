using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Input de Obter produto eCommerce por Id
    /// </summary>
    public record ObterProdutoECommerceInput
    {
        /// <summary>
        /// Id do produto de eCommerce
        /// </summary>
        [Required]
        public int Id { get; set; }
    }
}
