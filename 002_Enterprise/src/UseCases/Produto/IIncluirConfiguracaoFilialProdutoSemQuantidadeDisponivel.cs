/*
 * Adds a branch configuration for products without available quantity. Alongside the database
 * context, it receives the matching lookup contract,
 * IBuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial, as a parameter.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Produto.IncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel;

namespace Enterprise.UseCases.Produto;

public interface IIncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel
{
    ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IBuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial buscarConfiguracaoProdutoSemQuantidadeDisponivelFilial);
}
