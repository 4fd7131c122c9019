/*
 * Carries the city and bairro route-search filter; UsuarioOid stays out of JSON.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.Roteiro
{
	public record BuscarRoteirosInput
	{
		public int OidCidade { get; set; }

		public string Bairro { get; set; }

		[JsonIgnore]
		public int? UsuarioOid { get; set; }
	}
}
