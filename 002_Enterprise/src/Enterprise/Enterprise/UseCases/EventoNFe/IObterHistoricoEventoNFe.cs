
/*
 * Contract for ObterHistoricoEventoNFe that takes an Input and a database context, with nullable
 * annotations disabled.
 */
#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IObterHistoricoEventoNFe
	{
		ResultadoOperacao<ObterHistoricoEventoNFe.Output> Executar(ObterHistoricoEventoNFe.Input input, 
                                                                   EnterpriseDBContext dbContext);
	}
}
