
/*
 * Contract that IReprocessarCustoMedio receives as a collaborator; it takes an Input and a
 * database context.
 */
#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IValidarPeriodoEncerramento
	{
		ResultadoOperacao<ValidarPeriodoEncerramento.Output> Executar(ValidarPeriodoEncerramento.Input input, EnterpriseDBContext dbContext);
	}
}
