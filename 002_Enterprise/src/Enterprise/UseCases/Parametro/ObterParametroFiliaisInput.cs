/*
 * Filters for the per-branch parameter lookup, also used as cache key: compared by value, except
 * its arrays, which compare by reference.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.Parametro
{
	public record ObterParametroFiliaisInput
	{
		[Required]
		public string NomeInterno { get; set; }
		public int UsuarioOid { get; set; }
		public int EmpresaOid { get; set; }
		public int[] FilialOid { get; set; }
		public string[] FilialCodigo { get; set; }
		public bool DesconsiderarValorPadrao { get; set; }
	}
}
