/*
 * Wraps one stored credit-processing record as a use-case result.
 */
namespace Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;

public class ProcessamentoNeocreditOutput
{
	public Enterprise.Models.ProcessamentoNeoCredit Processamento { get; set; }
}
