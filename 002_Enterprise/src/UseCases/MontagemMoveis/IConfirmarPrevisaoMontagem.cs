/*
 * Confirms an assembly forecast. It receives the database and transaction contexts plus
 * IObterDataHoraBD and IAlterarChaveUnica as call parameters, so the caller chooses each
 * collaborator's implementation.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using static Enterprise.UseCases.MontagemMoveis.ConfirmarPrevisaoMontagem;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IConfirmarPrevisaoMontagem
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IAlterarChaveUnica alterarChaveUnica);
}
