
/*
 * Contract that takes CarregarFiliaisProcessamentoAutomaticoCiap.Input and a database context and
 * returns the Output inside ResultadoOperacao.
 */
namespace Enterprise.UseCases.AtivoFixo
{
	public interface ICarregarFiliaisProcessamentoAutomaticoCiap
	{
		ResultadoOperacao<CarregarFiliaisProcessamentoAutomaticoCiap.Output> Executar(CarregarFiliaisProcessamentoAutomaticoCiap.Input input, EnterpriseDBContext dbContext);
	}
}
