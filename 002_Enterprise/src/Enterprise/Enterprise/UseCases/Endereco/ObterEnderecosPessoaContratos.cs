using System.Collections.Generic;

namespace Enterprise.UseCases.Endereco
{
	/// <summary>
	/// Filtros de ObterEnderecosPessoa: informe apenas um entre OidPessoa, CodigoFilial e OidEndereco.
	/// </summary>
	public class ObterEnderecosPessoaInput
	{
		public int OidPessoa { get; set; }

		public string CodigoFilial { get; set; }

		public int OidEndereco { get; set; }

		/// <summary>Filtra os endereços por estas classificações (categorias de endereço).</summary>
		public int[] OidClassificacaoEndereco { get; set; }

		/// <summary>Devolve todas as classificações dos endereços filtrados, e não só as pedidas.</summary>
		public bool RetornarTodasClassificacoes { get; set; }

		/// <summary>Devolve apenas o primeiro endereço (o de maior prioridade).</summary>
		public bool RetornarSomenteUm { get; set; }
	}

	/// <summary>
	/// Endereço de uma pessoa/filial, com cidade, estado, país e classificações.
	/// </summary>
	public class ObterEnderecosPessoaOutput
	{
		public int OidEndereco { get; set; }
		public string Rua { get; set; }
		public string Numero { get; set; }
		public string Complemento { get; set; }
		public string CEP { get; set; }
		public string Referencia { get; set; }
		public string Bairro { get; set; }
		public string Cidade { get; set; }
		public string DDDCidade { get; set; }
		public string Estado { get; set; }
		public string SiglaUF { get; set; }
		public string Pais { get; set; }
		public string SiglaPais { get; set; }
		public int OidCidade { get; set; }
		public int OidEstado { get; set; }
		public int OidPais { get; set; }
		public List<CLassificacoesOutput> Classificacoes { get; set; } = new List<CLassificacoesOutput>();
	}

	/// <summary>
	/// Classificação (categoria) de um endereço.
	/// </summary>
	public class CLassificacoesOutput
	{
		public int Oid { get; set; }
		public string Nome { get; set; }
		public string NomeInterno { get; set; }
	}
}
