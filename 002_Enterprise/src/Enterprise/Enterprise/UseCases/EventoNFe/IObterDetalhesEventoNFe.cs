/*
 * Contract for ObterDetalhesEventoNFe that receives an IObterDadosUsuario on each call alongside
 * its Input and database context.
 */
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.EventoNFe
{
	public interface IObterDetalhesEventoNFe
	{
		ResultadoOperacao<ObterDetalhesEventoNFe.Output> Executar(ObterDetalhesEventoNFe.Input input, 
                                                                  EnterpriseDBContext dbContext, 
                                                                  IObterDadosUsuario obterDadosUsuario);
	}
}
