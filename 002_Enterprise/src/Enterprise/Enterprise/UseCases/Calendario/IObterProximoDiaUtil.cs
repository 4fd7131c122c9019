
/*
 * Contract for ObterProximoDiaUtil: an Input and a database context in, the Output in
 * ResultadoOperacao out.
 */
namespace Enterprise.UseCases.Calendario
{
	public interface IObterProximoDiaUtil
	{
		ResultadoOperacao<ObterProximoDiaUtil.Output> Executar(ObterProximoDiaUtil.Input input,
														  EnterpriseDBContext dbContext);
	}
}
