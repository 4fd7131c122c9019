
/*
 * Contract with no Input that takes only a database context.
 */
namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterFilaReprocessamento
	{
		ResultadoOperacao<ObterFilaReprocessamento.Output> Executar(EnterpriseDBContext dbContext);
	}
}
