/*
 * Registers an offer from CadastrarOfertaInput within the caller's transaction and returns the
 * offer data as DadosOfertaOutput from the Contratos namespace.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Oferta.Contratos;
using static Enterprise.UseCases.Oferta.CadastrarOferta;

namespace Enterprise.UseCases.Oferta;

public interface ICadastrarOferta
{
    ResultadoOperacao<DadosOfertaOutput> Executar(CadastrarOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
