
/*
 * Contract for ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha that takes an Input and a
 * database context and returns its Output in ResultadoOperacao.
 */
#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha
	{
		ResultadoOperacao<ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha.Output> Executar(ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha.Input input, EnterpriseDBContext dbContext);
	}
}
