
/*
 * Contract for DefinirPlanoContaGerencial that takes an Input and a database context and returns
 * its Output in ResultadoOperacao.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirPlanoContaGerencial
	{
		ResultadoOperacao<DefinirPlanoContaGerencial.Output> Executar(DefinirPlanoContaGerencial.Input input, EnterpriseDBContext dbContext);
	}
}
