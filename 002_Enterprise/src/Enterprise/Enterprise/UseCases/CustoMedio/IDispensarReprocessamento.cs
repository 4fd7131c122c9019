/*
 * Contract for DispensarReprocessamento that receives a transaction context and IObterDataHoraBD
 * on each call. Nullable annotations are disabled in this file, so reference parameters raise no
 * nullability warnings.
 */
using Enterprise.DB.TransactionContext;

#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IDispensarReprocessamento
	{
		ResultadoOperacao<DispensarReprocessamento.Output> Executar(DispensarReprocessamento.Input input,
                                                                 EnterpriseDBContext dbContext,
                                                                 ITransactionContext transactionContext,
                                                                 IObterDataHoraBD obterDataHoraBD);
	}
}
