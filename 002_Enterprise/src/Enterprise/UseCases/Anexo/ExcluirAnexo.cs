/*
 * Deletes one anexo row together with the Classificacoes rows and the ItensExternos row that share
 * its ItemOid, inside a transaction opened on the given context. All removals go out in a single
 * SaveChanges and are committed together. A missing anexo returns a validation error after rolling
 * back. Any exception also rolls back and is turned into a ResultadoOperacao by
 * ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Anexo
{
    /// <summary>
    /// Exclui um anexo e o que AnexarDocumento gravou com ele (ITEMEXTERNO e a classificação OLE).
    /// </summary>
    public class ExcluirAnexo
    {
        public ResultadoOperacao<bool> Executar(int oidAnexo, int usuarioOid, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var anexo = dbContext.Anexos.SingleOrDefault(a => a.Oid == oidAnexo);
                if (anexo == null)
                {
                    // The transaction is already open, so it is rolled back before returning
                    // rather than left pending.
                    transactionContext.Rollback();
                    return ResultadoOperacao<bool>.ErroValidacao($"Anexo [{oidAnexo}] não encontrado.");
                }

                // ItemOid is the key for both linked rows removed next.
                var oidItem = anexo.ItemOid;
                dbContext.Anexos.Remove(anexo);
                dbContext.Classificacoes.RemoveRange(dbContext.Classificacoes.Where(c => c.ItemOid == oidItem));
                var item = dbContext.ItensExternos.SingleOrDefault(i => i.Oid == oidItem);
                // A missing external item is tolerated; the anexo and classifications are still
                // deleted.
                if (item != null)
                    dbContext.ItensExternos.Remove(item);
                dbContext.SaveChanges();

                transactionContext.Commit();

                return ResultadoOperacao<bool>.Sucesso(true);
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
    }
}
