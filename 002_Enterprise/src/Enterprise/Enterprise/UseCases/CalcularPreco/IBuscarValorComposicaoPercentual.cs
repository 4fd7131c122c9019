
/*
 * Contract that maps BuscarValorComposicaoPercentualInput and a database context to its Output,
 * with nullable annotations disabled.
 */
#nullable disable

namespace Enterprise.UseCases.CalcularPreco
{
	public interface IBuscarValorComposicaoPercentual
	{
		ResultadoOperacao<BuscarValorComposicaoPercentualOutput> Executar(BuscarValorComposicaoPercentualInput dados,
											EnterpriseDBContext dbContext);
	}
}
