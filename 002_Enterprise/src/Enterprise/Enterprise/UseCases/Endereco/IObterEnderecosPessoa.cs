/*
 * Contract that returns a List of ObterEnderecosPessoaOutput for an Input and a database context.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Endereco
{
	public interface IObterEnderecosPessoa
	{
		ResultadoOperacao<List<ObterEnderecosPessoaOutput>> Executar(ObterEnderecosPessoaInput input, EnterpriseDBContext dbContext);
	}
}
