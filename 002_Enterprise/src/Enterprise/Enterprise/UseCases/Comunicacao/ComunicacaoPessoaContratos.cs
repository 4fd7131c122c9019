/*
 * Data shapes for a person's contact entries. There is a read output, create and edit inputs that
 * differ only by the edited entry's Oid, and a delete result carrying a success flag and a
 * message. Nullable annotations are off for the whole file.
 */
#nullable disable
namespace Enterprise.UseCases.Comunicacao
{
	/// <summary>
	/// Comunicação (telefone, e-mail, WhatsApp...) de uma pessoa.
	/// </summary>
	public class ComunicacaoOutput
	{
		public int Oid { get; set; }
		public int PessoaOid { get; set; }
		public int CategoriaOid { get; set; }
		public string CategoriaNome { get; set; }
		public string Valor { get; set; }
		public int? OidEndereco { get; set; }
	}

	/// <summary>
	/// Because the two inputs are records, they compare by property values rather than by
	/// reference.
	/// </summary>
	public record CadastrarComunicacaoPessoaInput
	{
		public int CategoriaOid { get; set; }
		public string Valor { get; set; }
		public int? OidEndereco { get; set; }
		public int UsuarioOid { get; set; }
	}

	public record EditarComunicacaoPessoaInput
	{
		public int Oid { get; set; }
		public int CategoriaOid { get; set; }
		public string Valor { get; set; }
		public int? OidEndereco { get; set; }
		public int UsuarioOid { get; set; }
	}

	public class DeletarComunicacaoPessoaOutput
	{
		public bool Sucesso { get; set; }
		public string Mensagem { get; set; }
	}
}
