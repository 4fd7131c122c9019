/*
 * Contract that takes CadastrarAtualizarEnderecoInput, a database context and a transaction
 * context and returns CadastrarAtualizarEnderecoOutput.
 */
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.Endereco
{
	public interface ICadastrarAtualizarEndereco
	{
		ResultadoOperacao<CadastrarAtualizarEnderecoOutput> Executar(CadastrarAtualizarEnderecoInput dados,
																		   EnterpriseDBContext dBContext,
																		   ITransactionContext transactionContext);
	}
}
