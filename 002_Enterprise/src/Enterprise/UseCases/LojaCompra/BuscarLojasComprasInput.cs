/*
 * Search filters; blank text fields are ignored, and an Oid above 7 selects one record.
 */
namespace Enterprise.UseCases.LojaCompra
{
	public record BuscarLojasComprasInput
	{
		public int Oid { get; set; }
		public string Nome { get; set; }

		public string RazaoSocial { get; set; }

		public string Cnpj { get; set; }

		public int? UsuarioOid { get; set; }
	}
}
