/*
 * Data transfer record holding a user's Nome plus the nullable OidUsuario, OidFilial and
 * OidEmpresa values.
 */
using Enterprise.DB;
using Enterprise.Utils;
namespace Enterprise.UseCases.Usuario
{
	public record ObterDadosUsuarioPorTokenOutput //DTO
	{
		public int? OidUsuario { get; set; }

		public string Nome { get; set; }

		public int? OidFilial { get; set; }

		public int? OidEmpresa { get; set; }
	}
}
