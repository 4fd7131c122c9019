/*
 * Contract that takes oidPessoa, oidComunicacao and oidUsuario as three consecutive ints, so the
 * compiler cannot catch swapped arguments. It also needs a database context and a transaction
 * context.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;

namespace Enterprise.UseCases.Comunicacao
{
	public interface IDeletarComunicacaoPessoa
	{
		ResultadoOperacao<DeletarComunicacaoPessoaOutput> Executar(int oidPessoa,
						 										   int oidComunicacao,
																   int oidUsuario,
						 										   EnterpriseDBContext dbContext,
						 										   ITransactionContext transactionContext);
	}
}
