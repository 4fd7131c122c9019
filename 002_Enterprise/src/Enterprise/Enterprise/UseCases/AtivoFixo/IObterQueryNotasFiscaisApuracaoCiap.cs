/*
 * Contract that returns an IQueryable of OutputItem, not a loaded list, so IProcessarCiap and
 * IBuscarNotasFiscaisApuracaoCiap can compose it further before it is enumerated.
 */
using System.Linq;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IObterQueryNotasFiscaisApuracaoCiap
	{
		ResultadoOperacao<IQueryable<ObterQueryNotasFiscaisApuracaoCiap.OutputItem>> Executar(ObterQueryNotasFiscaisApuracaoCiap.Input input, EnterpriseDBContext dbContext);
	}
}
