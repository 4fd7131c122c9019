/*
 * Contract for ObterPatrimoniosCadastradosNotaFiscal. IValidarExclusaoNotaFiscalEntrada receives
 * an implementation of it on each call.
 */
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IObterPatrimoniosCadastradosNotaFiscal
	{
		ResultadoOperacao<ObterPatrimoniosCadastradosNotaFiscal.Output> Executar(ObterPatrimoniosCadastradosNotaFiscal.Input input, EnterpriseDBContext dbContext);
	}
}
