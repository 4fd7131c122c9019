/*
 * Result of the invalidation: the distinct OIDs processed, their count, and how many caches were
 * invalidated.
 */
namespace Enterprise.UseCases.Usuario
{
	public class InvalidarCacheSessoesAplicativoMortasOutput
	{
		public int QuantidadeSessoesInformadas { get; set; }
		public int QuantidadeSessoesComCacheInvalidado { get; set; }
		public List<int> OidsSessoesAplicativo { get; set; } = new();
	}
}
