/*
 * Contract with the same shape as ICadastrarComunicacaoPessoa except for the Input type, returning
 * the same ComunicacaoOutput.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;


#nullable disable

namespace Enterprise.UseCases.Comunicacao
{
	public interface IEditarComunicacaoPessoa
	{
		ResultadoOperacao<ComunicacaoOutput> Executar(EditarComunicacaoPessoaInput dados,
																		  int oidPessoa,
																		  EnterpriseDBContext dbContext,
																		  ITransactionContext transactionContext);
	}
}
