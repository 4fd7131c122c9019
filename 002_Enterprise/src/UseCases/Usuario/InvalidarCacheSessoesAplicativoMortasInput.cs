/*
 * Request holding the application session OIDs whose caches are to be invalidated.
 */
namespace Enterprise.UseCases.Usuario
{
	public class InvalidarCacheSessoesAplicativoMortasInput
	{
		public List<int> OidsSessoesAplicativo { get; set; } = new();
	}
}
