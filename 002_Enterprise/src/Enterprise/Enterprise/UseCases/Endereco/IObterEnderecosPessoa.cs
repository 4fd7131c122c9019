using System.Collections.Generic;
using Enterprise.DB.Enumeradores;

namespace Enterprise.UseCases.Endereco
{
	public interface IObterEnderecosPessoa
	{
		ResultadoOperacao<List<ObterEnderecosPessoaOutput>> Executar(ObterEnderecosPessoaInput input, EnterpriseDBContext dbContext);
	}
}
