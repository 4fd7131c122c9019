
/*
 * Contract that maps CalcularPrecosInput and a database context to CalcularPrecosOutput.
 */
namespace Enterprise.UseCases.CalcularPreco
{
	public interface ICalcularPrecos
	{
		ResultadoOperacao<CalcularPrecosOutput> Executar(CalcularPrecosInput dados,
											 EnterpriseDBContext dbContext);
	}
}
