/*
 * Registers offer products from a whole List of CadastrarProdutosOfertaInput in one call, all
 * under the single transaction context the caller supplies.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Oferta.CadastrarProdutosOferta;

namespace Enterprise.UseCases.Oferta;

public interface ICadastrarProdutosOferta
{
    ResultadoOperacao<CadastrarProdutosOfertaOutput> Executar(List<CadastrarProdutosOfertaInput> filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
