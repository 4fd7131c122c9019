
/*
 * Contract for ObterItensNotaFiscalComRejeicaoCustoMedio that takes an Input and a database
 * context, with nullable annotations disabled.
 */
#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IObterItensNotaFiscalComRejeicaoCustoMedio
	{
		ResultadoOperacao<ObterItensNotaFiscalComRejeicaoCustoMedio.Output> Executar(ObterItensNotaFiscalComRejeicaoCustoMedio.Input input, EnterpriseDBContext dbContext);
	}
}
