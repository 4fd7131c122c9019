/*
 * Decides whether a financial act counts as processed, running the check inside a transaction. The
 * transaction is committed on success and rolled back on any exception, which is then returned as
 * a failure result. When neither count is positive and OidAtoFinanceiro exceeds 7, _Executar adds
 * and then removes an Excluido row and reports not processed. Otherwise it reports processed
 * without touching the database.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Recebimento;

public class VerificarDocumentoProcessado
{
    public ResultadoOperacao<VerificarDocumentoProcessadoOutput> Executar
       (VerificarDocumentoProcessadoInput input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var resultadoOperacao = new ResultadoOperacao<VerificarDocumentoProcessadoOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(input, dbContext),
            };

            transactionContext.Commit();
            return resultadoOperacao;
        }
        catch(Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<VerificarDocumentoProcessadoOutput>.Obter(ex);
        }
    }

    private static VerificarDocumentoProcessadoOutput _Executar
       (VerificarDocumentoProcessadoInput input,
        EnterpriseDBContext dbContext)
    {
        VerificarDocumentoProcessadoOutput output;

        // All three conditions must hold: 0 received, 0 selected and Oid 8 take this branch, while
        // Oid 7 or any positive count does not.
        if(input.QuantidadeRecebidos <= 0 &&
           input.QuantidadeSelecionada <= 0 &&
           input.OidAtoFinanceiro > 7)
        {
            var excluido = new Excluido
            {
                Oid = input.OidAtoFinanceiro,
                AplicativoOid = 7,
                ExcluidoPor = 1,
            };

            dbContext.Excluidos.Add(excluido);
            dbContext.SaveChanges();
            dbContext.Excluidos.Remove(excluido);
            dbContext.SaveChanges();

            output = new VerificarDocumentoProcessadoOutput();
        }
        else
        {
            output = new VerificarDocumentoProcessadoOutput
            {
                Processado = true,
            };
        }

        return output;
    }
}
