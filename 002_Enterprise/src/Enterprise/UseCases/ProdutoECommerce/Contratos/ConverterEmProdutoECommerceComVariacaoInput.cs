/*
 * Requires a platform id, while the first variation characteristic id may stay null.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos {
	public record ConverterEmProdutoECommerceComVariacaoInput {
		public int OidPlataforma { get; set; }
		public int? IdCaracteristicaVariacao1 { get; set; }
	}
}
