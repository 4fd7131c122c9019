/*
 * Saves a branch configuration for products without available quantity. It takes the database and
 * transaction contexts, IObterDataHoraBD, and IObterDadosUsuario, which fetches user data by oid.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Usuario;
using static Enterprise.UseCases.Produto.SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel;

namespace Enterprise.UseCases.Produto;

public interface ISalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel
{
    ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD, IObterDadosUsuario obterDadosUsuario);
}
