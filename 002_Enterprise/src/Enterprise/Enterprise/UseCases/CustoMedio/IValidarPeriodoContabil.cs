
/*
 * Contract for ValidarPeriodoContabil that takes an Input and a database context.
 */
namespace Enterprise.UseCases.CustoMedio
{
	public interface IValidarPeriodoContabil
	{
		ResultadoOperacao<ValidarPeriodoContabil.Output> Executar(ValidarPeriodoContabil.Input input,
																  EnterpriseDBContext dbContext);
	}
}
