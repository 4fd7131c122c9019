/*
 * Contract that takes an Input, a database context and an IObterFusoHorarioUTC. It is not handed
 * an IComponenteNFe, while the send and cancel contracts receive both it and the component.
 */
using Enterprise.UseCases.Filial;

#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IConfigurarComponenteNFe
	{
		ResultadoOperacao<ConfigurarComponenteNFe.Output> Executar(ConfigurarComponenteNFe.Input input,
                                                                   EnterpriseDBContext dbContext,
                                                                   IObterFusoHorarioUTC obterFusoHorarioUTC);
	}
}
