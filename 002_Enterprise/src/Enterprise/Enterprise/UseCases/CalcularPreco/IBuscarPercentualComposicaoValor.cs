
/*
 * Contract that maps BuscarPercentualComposicaoValorInput and a database context to its Output,
 * with nullable annotations disabled.
 */
#nullable disable

namespace Enterprise.UseCases.CalcularPreco
{
	public interface IBuscarPercentualComposicaoValor
	{
		ResultadoOperacao<BuscarPercentualComposicaoValorOutput> Executar(BuscarPercentualComposicaoValorInput dados,
											EnterpriseDBContext dbContext);
	}
}
