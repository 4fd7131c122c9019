
/*
 * Contract for ExcluirItemFilaReprocessamento that takes only an Input and a database context,
 * with no transaction context.
 */
namespace Enterprise.UseCases.CustoMedio
{
	public interface IExcluirItemFilaReprocessamento
	{
		ResultadoOperacao<ExcluirItemFilaReprocessamento.Output> Executar(ExcluirItemFilaReprocessamento.Input input,
																   EnterpriseDBContext dbContext);
	}
}
