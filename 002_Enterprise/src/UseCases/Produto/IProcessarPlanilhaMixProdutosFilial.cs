/*
 * Processes a branch product-mix spreadsheet from ProcessarPlanilhaMixProdutosFilial.Input and
 * returns its Output through the database context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Produto.ProcessarPlanilhaMixProdutosFilial;

namespace Enterprise.UseCases.Produto;

public interface IProcessarPlanilhaMixProdutosFilial
{
    ResultadoOperacao<Output> Executar(
                Input input,
                EnterpriseDBContext dbContext);
}
