/*
 * Fetches a branch's configuration for products without available quantity through the database
 * context, returning BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Produto.BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial;

namespace Enterprise.UseCases.Produto;

public interface IBuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial
{
    ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
