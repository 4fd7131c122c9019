
/*
 * Contract that takes no Input, only a database context, and returns
 * ObterDataUltimoEncerramentoCustoMedioDiarioProcessado.Output.
 */
namespace Enterprise.UseCases.CustoMedio
{
    public interface IObterDataUltimoEncerramentoCustoMedioDiarioProcessado
    {
        ResultadoOperacao<ObterDataUltimoEncerramentoCustoMedioDiarioProcessado.Output> Executar(EnterpriseDBContext dbContext);
    }
}
