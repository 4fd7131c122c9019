/*
 * Validates whether a branch–product link can be deleted and returns
 * ValidarExclusaoFilialProduto.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto;

namespace Enterprise.UseCases.Produto;

public interface IValidarExclusaoFilialProduto
{
    ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
