/*
 * Holds one address for ETL registration, tied to PessoaOid, FilialOid and UsuarioOid.
 */
namespace Enterprise.UseCases.ETL.Contratos;

public record CadastrarEnderecoETLInput
{
	/// <summary>
	/// Unlike the nullable strings and array, CidadeOid and the three trailing ids are plain ints,
	/// so they read 0 when never set.
	/// </summary>
	public int CidadeOid { get; set; }
	public string? Bairro { get; set; }
	public string? Complemento { get; set; }
	public string? Numero { get; set; }
	public string? Cep { get; set; }
	public string? Rua { get; set; }
	public string? Referencia { get; set; }
	public string? Uf { get; set; }
	public string? Latitude { get; set; }
	public string? Longitude { get; set; }
	public int[]? CategoriasOids { get; set; }
	public int UsuarioOid { get; set; }
	public int FilialOid { get; set; }
	public int PessoaOid { get; set; }
}
