/*
 * Contract with the same shape as ICadastrarEnderecoPessoa but with EditarEnderecoPessoaInput; it
 * also returns EnderecoOutput.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco.Contratos;

namespace Enterprise.UseCases.Endereco
{
	public interface IEditarEnderecoPessoa
	{
		ResultadoOperacao<EnderecoOutput> Executar(EditarEnderecoPessoaInput dados,
											       int oidPessoa,
											       EnterpriseDBContext dbContext,
											       ITransactionContext transactionContext);
	}
}
