
/*
 * Contract whose caller supplies the IObterQueryNotasFiscaisApuracaoCiap implementation on each
 * call, alongside the Input and a database context.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IBuscarNotasFiscaisApuracaoCiap
	{
		ResultadoOperacao<BuscarNotasFiscaisApuracaoCiap.Output> Executar(BuscarNotasFiscaisApuracaoCiap.Input input, EnterpriseDBContext dbContext, IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap);
	}
}
