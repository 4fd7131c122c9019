/*
 * Contract that takes BuscarInconsistenciasCiap.Input and a database context and returns its
 * Output in ResultadoOperacao. IVerificarInconsistenciasCadastroAutomaticoPatrimonio receives an
 * implementation of it as a collaborator.
 */
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IBuscarInconsistenciasCiap
	{
		ResultadoOperacao<BuscarInconsistenciasCiap.Output> Executar(BuscarInconsistenciasCiap.Input input, EnterpriseDBContext dbContext);
	}
}
