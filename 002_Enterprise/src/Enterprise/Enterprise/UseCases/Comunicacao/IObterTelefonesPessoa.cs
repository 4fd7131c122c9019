
/*
 * Contract for ObterTelefonesPessoa that also receives a Usuario.IObterDadosUsuario on each call.
 */
namespace Enterprise.UseCases.Comunicacao
{
	public interface IObterTelefonesPessoa
	{
		ResultadoOperacao<ObterTelefonesPessoa.Output> Executar(ObterTelefonesPessoa.Input input,
																EnterpriseDBContext dbContext,
																Usuario.IObterDadosUsuario obterDadosUsuario);
	}
}
