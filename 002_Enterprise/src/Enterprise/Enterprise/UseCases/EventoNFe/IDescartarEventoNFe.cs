/*
 * Contract that needs only a transaction context beside its Input and database context. Unlike
 * IExcluirEventoNFe, it gets no IGravarHistoricoEventoNFe or IObterDataHoraBD.
 */
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.EventoNFe
{
	public interface IDescartarEventoNFe
	{
		ResultadoOperacao<DescartarEventoNFe.Output> Executar(DescartarEventoNFe.Input input, 
                                                              EnterpriseDBContext dbContext, 
                                                              ITransactionContext transactionContext);
	}
}
