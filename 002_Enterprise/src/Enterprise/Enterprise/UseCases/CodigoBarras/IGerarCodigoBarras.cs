
/*
 * Contract that takes only an Input and, unlike most contracts in this namespace tree, no database
 * context.
 */
namespace Enterprise.UseCases.CodigoBarras
{
	public interface IGerarCodigoBarras
	{
		ResultadoOperacao<GerarCodigoBarras.Output> Executar(GerarCodigoBarras.Input input);
	}
}
