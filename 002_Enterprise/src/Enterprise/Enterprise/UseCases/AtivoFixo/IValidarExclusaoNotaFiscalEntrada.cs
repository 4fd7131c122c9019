
/*
 * Contract for ValidarExclusaoNotaFiscalEntrada that takes an
 * IObterPatrimoniosCadastradosNotaFiscal on each call, so the caller decides which lookup
 * implementation the validation uses.
 */
namespace Enterprise.UseCases.AtivoFixo
{
	public interface IValidarExclusaoNotaFiscalEntrada
	{
		ResultadoOperacao<ValidarExclusaoNotaFiscalEntrada.Output> Executar(ValidarExclusaoNotaFiscalEntrada.Input input,
																		    EnterpriseDBContext dbContext,
																		    IObterPatrimoniosCadastradosNotaFiscal obterPatrimoniosCadastradosNotaFiscal);
	}
}
