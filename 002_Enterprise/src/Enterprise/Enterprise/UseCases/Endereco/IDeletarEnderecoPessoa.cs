/*
 * Contract that takes oidPessoa, oidEndereco and oidUsuario as consecutive ints, so swapped
 * arguments still compile. It also needs database and transaction contexts.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco.Contratos;

namespace Enterprise.UseCases.Endereco
{
	public interface IDeletarEnderecoPessoa
	{
		ResultadoOperacao<DeletarEnderecoPessoaOutput> Executar(int oidPessoa,
						 										int oidEndereco,
																int oidUsuario,
																EnterpriseDBContext dbContext,
						 										ITransactionContext transactionContext);
	}
}
