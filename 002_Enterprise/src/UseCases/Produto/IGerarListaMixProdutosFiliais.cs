/*
 * Builds a product-mix list across branches. It receives IBuscarDadosMixProdutosFilial as a
 * parameter, alongside the database context, for per-branch data.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Produto.GerarListaMixProdutosFiliais;

namespace Enterprise.UseCases.Produto;

public interface IGerarListaMixProdutosFiliais
{
    ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        IBuscarDadosMixProdutosFilial buscarDadosMixProdutosFilial);
}
