
/*
 * Contract for VerificarPeriodosAnterioresNaoProcessados that needs only its Input and a database
 * context, with no transaction or IObterDataHoraBD collaborator.
 */
namespace Enterprise.UseCases.AtivoFixo
{
    public interface IVerificarPeriodosAnterioresNaoProcessados
    {
        ResultadoOperacao<VerificarPeriodosAnterioresNaoProcessados.Output> Executar(VerificarPeriodosAnterioresNaoProcessados.Input input,
                                                                                             EnterpriseDBContext dbContext);
    }
}
