
/*
 * Contract that IProcessarCiap receives as a collaborator; it takes an Input and a database
 * context.
 */
namespace Enterprise.UseCases.Calendario
{
	public interface IObterUltimoDiaUtilMes
	{
		ResultadoOperacao<ObterUltimoDiaUtilMes.Output> Executar(ObterUltimoDiaUtilMes.Input input, EnterpriseDBContext dbContext);
	}
}
