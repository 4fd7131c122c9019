/*
 * Recomputes a note's ICMS mono-retention totals from its items inside a transaction. Executar
 * opens the transaction on the context and runs the totalization. It commits on success and rolls
 * back on any exception. The note's two totals are reset to zero and then summed from items with a
 * positive ValorICMSMonoRET, and the result is saved.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    public class TotalizarDadosCombustivel
    {
        public ResultadoOperacao<bool> Executar(int NumeroOrdem, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before the totalization so its SaveChanges falls between
                // Begin and Commit. Any exception then reaches the Rollback below.
                transactionContext.BeginTransaction(dbContext);
                var resultadoOperacao = new ResultadoOperacao<bool>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _GravarTotaisDadosCombustivel(NumeroOrdem, dbContext),
                    Erro = null
                };

                // Commit also runs when the note was not found, because that case returns false
                // rather than throwing.
                transactionContext.Commit(); 
                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        private bool _GravarTotaisDadosCombustivel(int NumeroOrdem, EnterpriseDBContext dbContext)
        {
            var dadosNotaNfe = dbContext.DadosNotaNfe.FirstOrDefault(p => p.NumeroDeOrdem == NumeroOrdem);
            // A missing note returns false and saves nothing.
            if (dadosNotaNfe == null) { return false; }

            // Totals are reset first so a note with no qualifying items ends at zero instead of
            // keeping earlier values.
            dadosNotaNfe.QuantidadeBCMonoRet = 0;
            dadosNotaNfe.ValorICMSMonoRET = 0;

            // Only items with positive retained ICMS count. For example, items
            // (QuantidadeBCMonoRet 10, ValorICMSMonoRET 2) and (5, 0) give totals 10 and 2, since
            // the second item is filtered out.
            var dadosItemNfe = (from a in dbContext.DadosItemNFe where a.NumeroDeOrdem == NumeroOrdem && a.ValorICMSMonoRET > 0 orderby a.NumeroItem select a).ToList();
            if (dadosItemNfe.Count > 0)
            {
                foreach (var reg in dadosItemNfe)
                {
                    dadosNotaNfe.QuantidadeBCMonoRet = dadosNotaNfe.QuantidadeBCMonoRet + reg.QuantidadeBCMonoRet;
                    dadosNotaNfe.ValorICMSMonoRET = dadosNotaNfe.ValorICMSMonoRET + reg.ValorICMSMonoRET;
                }
            }

            // Persists the reset and summed totals on the tracked note entity.
            dbContext.SaveChanges();

            return true;
        }
    }
}
