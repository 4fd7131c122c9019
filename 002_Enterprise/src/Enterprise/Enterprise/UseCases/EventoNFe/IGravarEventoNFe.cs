/*
 * Contract for GravarEventoNFe that receives a transaction context and IObterDataHoraBD on each
 * call. Its parameter list matches IGravarHistoricoEventoNFe except for the Input and Output
 * types.
 */
using Enterprise.DB.TransactionContext;

#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IGravarEventoNFe
	{
		ResultadoOperacao<GravarEventoNFe.Output> Executar(GravarEventoNFe.Input input, 
                                                           EnterpriseDBContext dbContext, 
                                                           ITransactionContext transactionContext,
                                                           IObterDataHoraBD obterDataHoraBD);
	}
}
