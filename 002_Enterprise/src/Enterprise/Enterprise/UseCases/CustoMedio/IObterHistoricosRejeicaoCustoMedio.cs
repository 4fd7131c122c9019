
/*
 * Contract for ObterHistoricosRejeicaoCustoMedio that takes an Input and a database context.
 */
namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterHistoricosRejeicaoCustoMedio
	{
		ResultadoOperacao<ObterHistoricosRejeicaoCustoMedio.Output> Executar(ObterHistoricosRejeicaoCustoMedio.Input input, EnterpriseDBContext dbContext);
	}
}
