
/*
 * Contract whose name ends in CustoMedios but whose Input and Output are nested in
 * ObterNotasFiscaisComRejeicaoCustoMedio.
 */
#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterNotasFiscaisComRejeicaoCustoMedios
	{
		ResultadoOperacao<ObterNotasFiscaisComRejeicaoCustoMedio.Output> Executar(ObterNotasFiscaisComRejeicaoCustoMedio.Input input, EnterpriseDBContext dbContext);
	}
}
