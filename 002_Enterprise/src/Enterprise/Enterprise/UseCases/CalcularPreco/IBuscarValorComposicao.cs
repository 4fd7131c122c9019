
/*
 * Contract that maps BuscarValorComposicaoInput and a database context to
 * BuscarValorComposicaoOutput.
 */
namespace Enterprise.UseCases.CalcularPreco
{
	public interface IBuscarValorComposicao
	{
		ResultadoOperacao<BuscarValorComposicaoOutput> Executar(BuscarValorComposicaoInput dados,
											EnterpriseDBContext dbContext);
	}
}
