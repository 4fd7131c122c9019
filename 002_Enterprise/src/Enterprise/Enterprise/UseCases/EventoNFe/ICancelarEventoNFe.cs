/*
 * Contract with the same collaborator list as IEnviarEventoNFe: a transaction context, an
 * IComponenteNFe instance, IConfigurarComponenteNFe, IGravarHistoricoEventoNFe, IObterDataHoraBD
 * and IObterFusoHorarioUTC. The component and its configurer arrive as separate parameters.
 * IConfigurarComponenteNFe's own Executar needs the IObterFusoHorarioUTC that is also passed here.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Filial;

#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface ICancelarEventoNFe
	{
		ResultadoOperacao<CancelarEventoNFe.Output> Executar(CancelarEventoNFe.Input input, 
                                                             EnterpriseDBContext dbContext, 
                                                             ITransactionContext transactionContext,
                                                             IComponenteNFe componenteNFe,
                                                             IConfigurarComponenteNFe configurarComponenteNFe,
                                                             IGravarHistoricoEventoNFe gravarHistoricoEventoNFe,
                                                             IObterDataHoraBD obterDataHoraBD,
                                                             IObterFusoHorarioUTC obterFusoHorarioUTC);
	}
}
