/*
 * Contract that returns one EnderecoOutput given oidPessoa, oidEndereco and a database context.
 */
using Enterprise.UseCases.Endereco.Contratos;

#nullable disable

namespace Enterprise.UseCases.Endereco
{
	public interface IObterEnderecoPessoa
	{
		ResultadoOperacao<EnderecoOutput> Executar(int oidPessoa, int oidEndereco, EnterpriseDBContext dbContext);
	}
}
