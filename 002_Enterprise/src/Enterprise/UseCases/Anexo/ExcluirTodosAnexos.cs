using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Anexo
{
    /// <summary>
    /// Exclui todos os anexos de uma entidade e o que AnexarDocumento gravou com cada um (ITEMEXTERNO e a classificação OLE),
    /// como ExcluirAnexo faz para um anexo só.
    /// </summary>
    public class ExcluirTodosAnexos
    {
        public ResultadoOperacao<bool> Executar(int entidadeOid, int usuarioOid, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var anexos = dbContext.Anexos.Where(a => a.EntidadeOid == entidadeOid).ToList();
                var oidsItens = anexos.Select(a => a.ItemOid).Distinct().ToList();

                dbContext.Anexos.RemoveRange(anexos);
                dbContext.Classificacoes.RemoveRange(dbContext.Classificacoes.Where(c => c.ItemOid != null && oidsItens.Contains(c.ItemOid.Value)));
                dbContext.ItensExternos.RemoveRange(dbContext.ItensExternos.Where(i => oidsItens.Contains(i.Oid)));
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
