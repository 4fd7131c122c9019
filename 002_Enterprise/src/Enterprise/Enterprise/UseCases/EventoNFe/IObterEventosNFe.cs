
/*
 * Contract for ObterEventosNFe that takes only an Input and a database context.
 */
namespace Enterprise.UseCases.EventoNFe
{
	public interface IObterEventosNFe
	{
		ResultadoOperacao<ObterEventosNFe.Output> Executar(ObterEventosNFe.Input input, 
                                                           EnterpriseDBContext dbContext);
	}
}
