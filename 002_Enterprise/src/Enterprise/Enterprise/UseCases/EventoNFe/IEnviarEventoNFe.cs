/*
 * Contract whose parameter list matches ICancelarEventoNFe exactly: Input, database and
 * transaction contexts, an IComponenteNFe, IConfigurarComponenteNFe, IGravarHistoricoEventoNFe,
 * IObterDataHoraBD and IObterFusoHorarioUTC. IGravarHistoricoEventoNFe itself needs a database
 * context, a transaction context and IObterDataHoraBD, and this contract receives each of them.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Filial;

#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IEnviarEventoNFe
	{
		ResultadoOperacao<EnviarEventoNFe.Output> Executar(EnviarEventoNFe.Input input, 
                                                           EnterpriseDBContext dbContext, 
                                                           ITransactionContext transactionContext,
                                                           IComponenteNFe componenteNFe,
                                                           IConfigurarComponenteNFe configurarComponenteNFe,
                                                           IGravarHistoricoEventoNFe gravarHistoricoEventoNFe,
                                                           IObterDataHoraBD obterDataHoraBD,
                                                           IObterFusoHorarioUTC obterFusoHorarioUTC);
	}
}
