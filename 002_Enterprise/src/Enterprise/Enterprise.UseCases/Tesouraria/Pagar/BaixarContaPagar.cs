/*
 * Settles payable accounts in a single call. The inherited preparation step builds an
 * AtoFinanceiro from the input. GravarBaixaPagar then writes it through the given transaction
 * context, and the transaction is committed only after both steps report success. An error from
 * either step is copied into the returned result and ends the flow before the commit.
 */
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Filial;
using Enterprise.DB;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Tesouraria.Pagar
{
    public class BaixarContaPagar : PrepararBaixaPagar
    {
        public new virtual ResultadoOperacao<BaixaContaAPagarOutput> Executar(BaixaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var resultado = new ResultadoOperacao<BaixaContaAPagarOutput>();
            try
            {

                // This call has two arguments, so it resolves to the inherited preparation
                // overload rather than to this method, and nothing recurses.
                var resultadoPreparo = Executar(dados, dbContext);
                if (resultadoPreparo.Status == StatusOperacao.ERRO)
                {
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = resultadoPreparo.Erro;
                    return resultado;
                }

                var resultadoGravacao = new GravarBaixaPagar().Executar(resultadoPreparo.Resultado.AtoFinanceiro, dbContext, transactionContext);
                if (resultadoGravacao.Status == StatusOperacao.ERRO)
                {
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = resultadoGravacao.Erro;
                    return resultado;
                }
                // Commit is reached only on the success path; early error returns and exceptions
                // leave the commit to whoever owns the context.
                transactionContext.Commit();

                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoGravacao.Resultado;
                return resultado;

            }
            catch (Exception ex)
            {
                // Exceptions from preparation, writing or Commit are turned into the returned
                // result by ObterResultadoOperacaoParaExcecao instead of propagating.
                return ObterResultadoOperacaoParaExcecao<BaixaContaAPagarOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
