/*
 * Fetches a branch's product-mix data for an Input. IGerarListaMixProdutosFiliais takes this
 * contract as a parameter.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Produto.BuscarDadosMixProdutosFilial;

namespace Enterprise.UseCases.Produto;

public interface IBuscarDadosMixProdutosFilial
{
    ResultadoOperacao<Output> Executar(
                Input input,
                EnterpriseDBContext dbContext);
}
