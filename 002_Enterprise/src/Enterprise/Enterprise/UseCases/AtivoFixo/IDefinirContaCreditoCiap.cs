
/*
 * Contract for DefinirContaCreditoCiap: an Input and a database context in, the Output in
 * ResultadoOperacao out.
 */
namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirContaCreditoCiap
	{
		ResultadoOperacao<DefinirContaCreditoCiap.Output> Executar(DefinirContaCreditoCiap.Input input, EnterpriseDBContext dbContext);
	}
}
