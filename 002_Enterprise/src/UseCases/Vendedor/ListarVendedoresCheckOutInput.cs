/*
 * Filter for the checkout seller listing: code, user OID and a list-all flag.
 */
namespace Enterprise.UseCases.Vendedor
{
	public record ListarVendedoresCheckOutInput
	{
		public string Codigo { get; set; }

		public int OidUsuario { get; set; }

		public bool ListarTodos { get; set; }
	}
}
