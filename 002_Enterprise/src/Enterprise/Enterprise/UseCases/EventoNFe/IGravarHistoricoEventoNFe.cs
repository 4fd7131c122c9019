/*
 * Contract taken as a collaborator by IEnviarEventoNFe, ICancelarEventoNFe and IExcluirEventoNFe.
 * It receives a transaction context and IObterDataHoraBD, and nullable annotations are disabled in
 * this file.
 */
using Enterprise.DB.TransactionContext;

#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IGravarHistoricoEventoNFe
	{
		ResultadoOperacao<GravarHistoricoEventoNFe.Output> Executar(GravarHistoricoEventoNFe.Input input, 
                                                                    EnterpriseDBContext dbContext, 
                                                                    ITransactionContext transactionContext,
                                                                    IObterDataHoraBD obterDataHoraBD);
	}
}
