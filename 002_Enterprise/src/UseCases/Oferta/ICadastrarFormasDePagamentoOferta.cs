/*
 * Registers an offer's payment methods from a CadastrarFormasDePagamentoOfertaInput, using the
 * caller's database and transaction contexts, and returns CadastrarFormasDePagamentoOfertaOutput.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Oferta.CadastrarFormasDePagamentoOferta;

namespace Enterprise.UseCases.Oferta;

public interface ICadastrarFormasDePagamentoOferta
{
    ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> Executar(CadastrarFormasDePagamentoOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
