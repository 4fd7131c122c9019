/*
 * Product count filter: all products, only counted ones or only uncounted ones.
 */
namespace Enterprise.UseCases.Produto.Contratos;

public enum FiltroContados
{
    TodosProdutos = 0,
    ProdutosContados = 1,
    ProdutosNaoContados = 2
}
