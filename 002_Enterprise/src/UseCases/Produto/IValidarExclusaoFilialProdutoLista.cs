/*
 * Validates deletion for a list of branch–product links. It receives the single-item
 * IValidarExclusaoFilialProduto contract as a parameter.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Produto.ValidarExclusaoFilialProdutoLista;

namespace Enterprise.UseCases.Produto;

public interface IValidarExclusaoFilialProdutoLista 
{
    ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IValidarExclusaoFilialProduto validarExclusaoFilialProduto);
}
