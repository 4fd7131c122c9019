/*
 * Logs a user in from FazerLoginUsuarioInput within the caller's transaction context. The client
 * IP is optional and defaults to null.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.Seguranca;

public interface IFazerLoginUsuario
{
    public ResultadoOperacao<FazerLoginUsuarioOutput> Executar(
        FazerLoginUsuarioInput dados,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        string? ipCliente = null);
}
