/*
 * Contract that, unlike IObterHistoricoCiap, receives an ITransactionContext and IObterDataHoraBD
 * alongside the Input and database context.
 */
using Enterprise.DB.TransactionContext;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IEstornarCiap
	{
		ResultadoOperacao<EstornarCiap.Output> Executar(EstornarCiap.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD);
	}
}
