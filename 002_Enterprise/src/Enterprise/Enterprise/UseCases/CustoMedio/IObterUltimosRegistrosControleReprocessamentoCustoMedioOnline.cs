
/*
 * Contract for ObterUltimosRegistrosControleReprocessamentoCustoMedioOnline that takes an Input
 * and a database context and returns its Output in ResultadoOperacao.
 */
namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterUltimosRegistrosControleReprocessamentoCustoMedioOnline
	{
		ResultadoOperacao<ObterUltimosRegistrosControleReprocessamentoCustoMedioOnline.Output> Executar(ObterUltimosRegistrosControleReprocessamentoCustoMedioOnline.Input input, EnterpriseDBContext dbContext);
	}
}
