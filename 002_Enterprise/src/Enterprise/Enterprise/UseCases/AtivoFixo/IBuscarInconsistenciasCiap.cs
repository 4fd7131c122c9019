using Microsoft.EntityFrameworkCore;
using Enterprise.DB.Enumeradores;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IBuscarInconsistenciasCiap
	{
		ResultadoOperacao<BuscarInconsistenciasCiap.Output> Executar(BuscarInconsistenciasCiap.Input input, EnterpriseDBContext dbContext);
	}
}
