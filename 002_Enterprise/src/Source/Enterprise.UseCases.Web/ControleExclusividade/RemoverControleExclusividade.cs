/*
 * Removes the exclusive-use lock row for a table and key inside a transaction, mirroring
 * GerarControleExclusividade. Executar opens the transaction, delegates the removal, commits, and
 * rolls back on any exception, returning an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.Utils;
using System;
using System.Linq;

namespace Enterprise.UseCases.ControleExclusividade
{
    public class RemoverControleExclusividade
    {
        public ResultadoOperacao<bool> Executar(ControleExclusividadeInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultado = _RemoverControleExclusividade(input, dbContext);

                transactionContext.Commit();

                return new()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = resultado,
                    Erro = null
                };
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        public bool _RemoverControleExclusividade(ControleExclusividadeInput input, EnterpriseDBContext dbContext)
        {
            // Deletes and saves immediately, and is invoked only when a matching row exists.
            Func<Models.ControleExclusividade, bool> removerControleExclusividade = (controleExclusividade) =>
            {
                dbContext.Remove(controleExclusividade);
                dbContext.SaveChanges();
                return true;
            };

            // Same concatenated key that GerarControleExclusividade stores, matched together with
            // the table name.
            var oidTabela = input.NomeTabela + input.Chave;
            var controleExlusividade = dbContext.ControleExclusividades.Where(i => i.OidTabela == oidTabela && i.NomeTabela == input.NomeTabela).FirstOrDefault();

            // A missing lock counts as success, so removing twice returns true both times. The
            // short-circuit skips the deletion when nothing is found.
            return controleExlusividade == null || removerControleExclusividade(controleExlusividade);
        }
    }
}
