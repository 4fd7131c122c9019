
/*
 * Contract that also takes a Usuario.IObterDadosUsuario on each call, alongside its Input and
 * database context.
 */
namespace Enterprise.UseCases.Carga
{
	public interface IValidarInclusaoItemCarga
	{
		ResultadoOperacao<ValidarInclusaoItemCarga.Output> Executar(ValidarInclusaoItemCarga.Input input,
																   EnterpriseDBContext dbContext,
																   Usuario.IObterDadosUsuario obterDadosUsuario);
	}
}
