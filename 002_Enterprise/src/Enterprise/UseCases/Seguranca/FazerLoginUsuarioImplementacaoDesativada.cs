/*
 * Provides an IFazerLoginUsuario implementation that ignores its arguments and returns an empty
 * result with no token or error.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Comportamento;

namespace Enterprise.UseCases.Seguranca;
public class FazerLoginUsuarioImplementacaoDesativada: IFazerLoginUsuario
{
    public ResultadoOperacao<FazerLoginUsuarioOutput> Executar(FazerLoginUsuarioInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext, string ipCliente = null)
    {
        return new ResultadoOperacao<FazerLoginUsuarioOutput> { };
    }

 
}
