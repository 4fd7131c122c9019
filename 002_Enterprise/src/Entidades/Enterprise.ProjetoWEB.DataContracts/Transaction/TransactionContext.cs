using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Enterprise.DB.TransactionContext
{
    /// <summary>
    /// Transação do banco compartilhada pelos casos de uso de uma requisição (registrada como scoped).
    /// Aceita aninhamento: um caso de uso que chama outro com o mesmo contexto abre e confirma "níveis";
    /// a transação do banco só é confirmada no Commit do nível mais externo. Um Rollback em qualquer nível
    /// desfaz a transação inteira e os Commit/Rollback seguintes dos níveis externos não fazem nada.
    /// </summary>
    public class TransactionContext : ITransactionContext
    {
        private readonly object _trava = new object();
        private IDbContextTransaction _transacao;
        private int _nivel;

        public void BeginTransaction(EnterpriseDBContext dbContext)
        {
            lock (_trava)
            {
                if (_nivel == 0 && _transacao == null && dbContext.Database.CurrentTransaction == null)
                {
                    _transacao = dbContext.Database.BeginTransaction();
                }

                _nivel++;
            }
        }

        public void Commit()
        {
            lock (_trava)
            {
                if (_nivel == 0)
                    return;

                _nivel--;

                if (_nivel == 0 && _transacao != null)
                {
                    try
                    {
                        _transacao.Commit();
                    }
                    finally
                    {
                        _Descartar();
                    }
                }
            }
        }

        public void Rollback()
        {
            lock (_trava)
            {
                _nivel = 0;

                if (_transacao == null)
                    return;

                try
                {
                    _transacao.Rollback();
                }
                finally
                {
                    _Descartar();
                }
            }
        }

        public void TransactionDispose()
        {
            lock (_trava)
            {
                _nivel = 0;
                _Descartar();
            }
        }

        private void _Descartar()
        {
            _transacao?.Dispose();
            _transacao = null;
        }
    }
}
