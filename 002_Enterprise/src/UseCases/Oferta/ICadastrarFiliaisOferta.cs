/*
 * Registers the branches of an offer from CadastrarFiliaisOfertaInput under a caller-supplied
 * transaction context, and returns CadastrarFiliaisOfertaOutput.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.UseCases.Oferta.CadastrarFiliaisOferta;

namespace Enterprise.UseCases.Oferta;

public interface ICadastrarFiliaisOferta
{
    ResultadoOperacao<CadastrarFiliaisOfertaOutput> Executar(CadastrarFiliaisOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
