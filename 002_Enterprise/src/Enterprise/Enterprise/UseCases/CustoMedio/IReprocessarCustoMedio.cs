/*
 * Contract with no Input that returns a List of strings. It receives a transaction context plus an
 * IValidarPeriodoEncerramento collaborator on each call.
 */
using Enterprise.DB.TransactionContext;
using System.Collections.Generic;

#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IReprocessarCustoMedio
	{
		ResultadoOperacao<List<string>> Executar(EnterpriseDBContext dbContext, 
                                                 ITransactionContext transactionContext,
			                                     IValidarPeriodoEncerramento validarPeriodoEncerramento);
	}
}
