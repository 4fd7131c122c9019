/*
 * Contract whose implementer gets a transaction context, IObterDataHoraBD and an
 * IValidarNotaDentroPeriodoContabil on each call, alongside its Input and database context. The
 * IValidarNotaDentroPeriodoContabil collaborator is passed in rather than created, so the caller
 * decides which implementation runs.
 */
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.CustoMedio
{
    public interface IAvaliarInconsistenciaEnviarReprocessamento
    {
        ResultadoOperacao<AvaliarInconsistenciaEnviarReprocessamento.Output> Executar(AvaliarInconsistenciaEnviarReprocessamento.Input input,
                                                                                      EnterpriseDBContext dbContext,
                                                                                      ITransactionContext transactionContext,
                                                                                      IObterDataHoraBD obterDataHoraBD,
                                                                                      IValidarNotaDentroPeriodoContabil validarNotaDentroPeriodoContabil);
    }
}
