/*
 * Contract that takes CadastrarEnderecoPessoaInput with oidPessoa as a separate int, plus database
 * and transaction contexts. It returns the EnderecoOutput also used by IEditarEnderecoPessoa and
 * IObterEnderecoPessoa.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco.Contratos;

namespace Enterprise.UseCases.Endereco
{
	public interface ICadastrarEnderecoPessoa
	{
		ResultadoOperacao<EnderecoOutput> Executar(CadastrarEnderecoPessoaInput dados,
		                             int oidPessoa,
		                             EnterpriseDBContext dbContext,
		                             ITransactionContext transactionContext);
	}
}
