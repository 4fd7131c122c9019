/*
 * Runs a receivable write-off in three steps. The two-argument Executar validates and builds the
 * financial act, GravarBaixaReceber persists it, and the transaction is committed only after both
 * succeed.
 */
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Tesouraria.Receber
{
    /// <summary>
    /// Baixa de contas a receber: prepara (valida e monta o ato financeiro), grava e confirma a transação.
    /// Par de BaixarContaPagar.
    /// </summary>
    public class BaixarContaReceber : PrepararBaixaReceber
    {
        /// <summary>
        /// Declared new, so it hides the inherited member of the same signature: a call through a
        /// PrepararBaixaReceber reference does not reach this body.
        /// </summary>
        public new virtual ResultadoOperacao<BaixaContaAReceberOutput> Executar(BaixaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var resultado = new ResultadoOperacao<BaixaContaAReceberOutput>();
            try
            {
                // Each step's error is copied into the result and returned before Commit, so a
                // failed step leaves this method without committing.
                var resultadoPreparo = Executar(dados, dbContext);
                if (resultadoPreparo.Status == StatusOperacao.ERRO)
                {
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = resultadoPreparo.Erro;
                    return resultado;
                }

                var resultadoGravacao = new GravarBaixaReceber().Executar(resultadoPreparo.Resultado.AtoFinanceiro, dbContext, transactionContext);
                if (resultadoGravacao.Status == StatusOperacao.ERRO)
                {
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = resultadoGravacao.Erro;
                    return resultado;
                }
                transactionContext.Commit();

                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoGravacao.Resultado;
                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception becomes an error result built from its message.
                return ObterResultadoOperacaoParaExcecao<BaixaContaAReceberOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
