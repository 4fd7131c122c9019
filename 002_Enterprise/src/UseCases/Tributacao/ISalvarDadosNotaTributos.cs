/*
 * Persists invoice tax data from SalvarDadosNotaTributosInput within the caller's transaction
 * context and returns SalvarDadosNotaTributosOutput.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.Tributacao;

public interface ISalvarDadosNotaTributos
{
    ResultadoOperacao<SalvarDadosNotaTributosOutput> Executar(SalvarDadosNotaTributosInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
