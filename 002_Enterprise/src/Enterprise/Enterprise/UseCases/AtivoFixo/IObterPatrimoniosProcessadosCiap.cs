
/*
 * Contract for ObterPatrimoniosProcessadosCiap that takes an Input and a database context and
 * returns the Output in ResultadoOperacao.
 */
namespace Enterprise.UseCases.AtivoFixo
{
	public interface IObterPatrimoniosProcessadosCiap
	{
		ResultadoOperacao<ObterPatrimoniosProcessadosCiap.Output> Executar(ObterPatrimoniosProcessadosCiap.Input input, EnterpriseDBContext dbContext);
	}
}
