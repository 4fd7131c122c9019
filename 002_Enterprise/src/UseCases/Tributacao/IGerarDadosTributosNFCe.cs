/*
 * Generates tax data for an NFC-e. Besides the database and transaction contexts, it receives a
 * concrete ObterTributacaoCBSIBSPorOperacao, not an interface, and the
 * IValidarProdutoCFOPCombustivel check.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.NotaFiscalEletronica;

namespace Enterprise.UseCases.Tributacao;

public interface IGerarDadosTributosNFCe
{
    ResultadoOperacao<GerarDadosTributosNFCeOutput> Executar(
        GerarDadosTributosNFCeInput input,
        ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel);
}
