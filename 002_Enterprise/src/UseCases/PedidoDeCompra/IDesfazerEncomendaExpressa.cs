/*
 * Undoes an express order from DesfazerEncomendaExpressa.Input. It uses the caller's transaction
 * context and IObterDataHoraBD alongside the database context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.PedidoDeCompra.DesfazerEncomendaExpressa;

namespace Enterprise.UseCases.PedidoDeCompra;

public interface IDesfazerEncomendaExpressa
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD);
}
