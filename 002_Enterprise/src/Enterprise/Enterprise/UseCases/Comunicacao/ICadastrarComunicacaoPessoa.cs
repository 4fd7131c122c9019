/*
 * Contract that takes CadastrarComunicacaoPessoaInput, oidPessoa as a separate int, a database
 * context and a transaction context. It returns the ComunicacaoOutput also used by
 * IEditarComunicacaoPessoa.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;


#nullable disable

namespace Enterprise.UseCases.Comunicacao
{
	public interface ICadastrarComunicacaoPessoa
	{
		ResultadoOperacao<ComunicacaoOutput> Executar(CadastrarComunicacaoPessoaInput dados,
																		  int oidPessoa,
																		  EnterpriseDBContext dbContext,
																		  ITransactionContext transactionContext);
	}
}
