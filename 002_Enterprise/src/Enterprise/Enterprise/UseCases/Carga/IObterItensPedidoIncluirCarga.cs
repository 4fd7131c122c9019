
/*
 * Contract that also needs a Usuario.IObterDadosUsuario, reached through the Usuario namespace
 * qualifier and not through a using directive.
 */
namespace Enterprise.UseCases.Carga
{
	public interface IObterItensPedidoIncluirCarga
	{
		ResultadoOperacao<ObterItensPedidoIncluirCarga.Output> Executar(ObterItensPedidoIncluirCarga.Input input,
																   EnterpriseDBContext dbContext,
																   Usuario.IObterDadosUsuario obterDadosUsuario);
	}
}
