using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao;
using Enterprise.DB.Enumeradores;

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
