/*
 * Describes one image to register, by catalogue URL or raw bytes, with an optional order.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos {
	public record CadastrarImagemProdutoECommerceInput {
		public int? Ordem { get; set; }
		public string UrlImagemCatalogo { get; set; }
		public byte[] Imagem { get; set; }
	}
}
