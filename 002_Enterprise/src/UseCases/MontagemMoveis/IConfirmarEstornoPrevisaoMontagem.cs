/*
 * Reverses a confirmed assembly forecast. The database context, the caller's transaction and the
 * IObterDataHoraBD dependency all arrive as call parameters rather than injected fields.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.MontagemMoveis.ConfirmarEstornoPrevisaoMontagem;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IConfirmarEstornoPrevisaoMontagem
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD);
}
