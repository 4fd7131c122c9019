
/*
 * Contract that IAvaliarInconsistenciaEnviarReprocessamento receives as a collaborator; it takes
 * an Input and a database context.
 */
namespace Enterprise.UseCases.CustoMedio
{
    public interface IValidarNotaDentroPeriodoContabil
    {
        ResultadoOperacao<ValidarNotaDentroPeriodoContabil.Output> Executar(ValidarNotaDentroPeriodoContabil.Input input,
                                                                            EnterpriseDBContext dbContext);
    }
}
