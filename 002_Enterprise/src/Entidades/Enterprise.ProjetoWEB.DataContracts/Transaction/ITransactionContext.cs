/*
 * Transaction contract; only BeginTransaction receives the EnterpriseDBContext, while Commit,
 * Rollback and TransactionDispose take no arguments.
 */
using Enterprise.DB;

namespace Enterprise.DB.TransactionContext
{
    public interface ITransactionContext
    {
        void BeginTransaction(EnterpriseDBContext dbContext);
        void Commit();
        void Rollback();
        void TransactionDispose();
    }
}
