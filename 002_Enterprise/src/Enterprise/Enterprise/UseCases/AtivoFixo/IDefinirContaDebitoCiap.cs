
/*
 * Contract with the same shape as IDefinirContaCreditoCiap, with nullable annotations disabled in
 * this file.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirContaDebitoCiap
	{
		ResultadoOperacao<DefinirContaDebitoCiap.Output> Executar(DefinirContaDebitoCiap.Input input, EnterpriseDBContext dbContext);
	}
}
