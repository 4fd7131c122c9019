/*
 * Confirms a furniture assembly. Its dependencies arrive per call: the database context, the
 * transaction context, IObterDataHoraBD and IObterDadosUsuario, the last of which fetches user
 * data by oid.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Usuario;
using static Enterprise.UseCases.MontagemMoveis.ConfirmarMontagem;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IConfirmarMontagem
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IObterDadosUsuario obterDadosUsuario);
}
