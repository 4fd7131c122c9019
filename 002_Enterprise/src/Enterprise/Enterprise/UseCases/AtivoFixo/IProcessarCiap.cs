/*
 * Contract for a CIAP processing run whose implementer gets every collaborator on each call. These
 * are an ITransactionContext, IApurarValoresCiap, IObterQueryNotasFiscaisApuracaoCiap,
 * IObterUltimoDiaUtilMes from Calendario, an IMonitorProgresso and IObterDataHoraBD. None of the
 * parameters has a default, so a caller must supply each of them.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.Progresso;

namespace Enterprise.UseCases.AtivoFixo
{
    public interface IProcessarCiap
    {
        ResultadoOperacao<ProcessarCiap.Output> Executar(ProcessarCiap.Input input,
                                                         EnterpriseDBContext dbContext,
                                                         ITransactionContext transactionContext,
                                                         IApurarValoresCiap apurarValoresCiap,
                                                         IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap,
                                                         IObterUltimoDiaUtilMes obterUltimoDiaUtilMes,
                                                         IMonitorProgresso monitorProgresso,
                                                         IObterDataHoraBD obterDataHoraBD);
    }
}
