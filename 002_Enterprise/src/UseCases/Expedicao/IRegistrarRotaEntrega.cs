/*
 * Registers a delivery route. It receives both the database context and an ITransactionContext
 * from the caller rather than creating its own.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Expedicao.RegistrarRotaEntrega;

namespace Enterprise.UseCases.Expedicao;

public interface IRegistrarRotaEntrega
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext);
}
