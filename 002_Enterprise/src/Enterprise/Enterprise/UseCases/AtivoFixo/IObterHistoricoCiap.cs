
/*
 * Contract for ObterHistoricoCiap that needs only the Input and a database context.
 */
namespace Enterprise.UseCases.AtivoFixo
{
	public interface IObterHistoricoCiap
	{
		ResultadoOperacao<ObterHistoricoCiap.Output> Executar(ObterHistoricoCiap.Input input, EnterpriseDBContext dbContext);
	}
}
