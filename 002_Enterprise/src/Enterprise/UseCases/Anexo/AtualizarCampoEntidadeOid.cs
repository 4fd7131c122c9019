using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Anexo
{
    /// <summary>
    /// Passa os anexos de uma entidade para outra: troca o EntidadeOid de todos os anexos gravados com o oid atual pelo novo.
    /// </summary>
    public class AtualizarCampoEntidadeOid
    {
        public ResultadoOperacao<bool> Executar(int entidadeOidAtual, int entidadeOidNovo, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                foreach (var anexo in dbContext.Anexos.Where(a => a.EntidadeOid == entidadeOidAtual).ToList())
                    anexo.EntidadeOid = entidadeOidNovo;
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
