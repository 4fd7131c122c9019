/*
 * Contract that receives a transaction context, IObterDataHoraBD and IGravarHistoricoEventoNFe,
 * but no IComponenteNFe. The transaction context and IObterDataHoraBD are what
 * IGravarHistoricoEventoNFe's own Executar requires besides its Input and database context.
 */
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.EventoNFe
{
	public interface IExcluirEventoNFe
	{
		ResultadoOperacao<ExcluirEventoNFe.Output> Executar(ExcluirEventoNFe.Input input, 
                                                            EnterpriseDBContext dbContext, 
                                                            ITransactionContext transactionContext,
                                                            IObterDataHoraBD obterDataHoraBD,
                                                            IGravarHistoricoEventoNFe gravarHistoricoEventoNFe);
	}
}
