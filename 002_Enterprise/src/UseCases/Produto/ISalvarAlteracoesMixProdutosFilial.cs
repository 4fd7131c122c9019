/*
 * Saves product-mix changes for a branch inside the caller's transaction context. IObterDataHoraBD
 * is passed in alongside the database context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Produto.SalvarAlteracoesMixProdutosFilial;

namespace Enterprise.UseCases.Produto;

public interface ISalvarAlteracoesMixProdutosFilial
{
    ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD);
}
