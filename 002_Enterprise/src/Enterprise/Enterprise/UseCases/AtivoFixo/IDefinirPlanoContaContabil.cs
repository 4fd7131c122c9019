
/*
 * Contract for DefinirPlanoContaContabil that takes an Input and a database context and returns
 * its Output in ResultadoOperacao.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirPlanoContaContabil
	{
		ResultadoOperacao<DefinirPlanoContaContabil.Output> Executar(DefinirPlanoContaContabil.Input input, EnterpriseDBContext dbContext);
	}
}
