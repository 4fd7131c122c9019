/*
 * Identifies the image to delete by its id and its product's id; both default to zero if unset.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos {
	public record DeletarImagemProdutoECommerceInput {
		public int ProdutoECommerceId { get; set; }
		public int Id { get; set; }
	}
}
