/*
 * Generates tax data for an outgoing invoice using the same collaborators as the NFC-e contract:
 * ObterTributacaoCBSIBSPorOperacao, the database and transaction contexts and
 * IValidarProdutoCFOPCombustivel.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.NotaFiscalEletronica;

namespace Enterprise.UseCases.Tributacao;

public interface IGerarDadosTributosNotaFiscalSaida
{
    ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput> Executar(
        GerarDadosTributosNotaFiscalSaidaInput input,
        ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel);
}
