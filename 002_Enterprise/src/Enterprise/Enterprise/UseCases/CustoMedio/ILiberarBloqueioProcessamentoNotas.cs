/*
 * Contract whose implementer receives four collaborators on each call besides the Input and
 * database context. They are a transaction context, IObterDataHoraBD, IObterDadosUsuario from the
 * Usuario use cases and IGravarAtualizarLiberacao from ControleLiberacao.
 * IGravarAtualizarLiberacao itself needs a transaction context and IObterDataHoraBD, and this
 * contract receives both.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ControleLiberacao;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.CustoMedio
{
    public interface ILiberarBloqueioProcessamentoNotas
    {
        ResultadoOperacao<LiberarBloqueioProcessamentoNotas.Output> Executar(LiberarBloqueioProcessamentoNotas.Input input,
                                                                             EnterpriseDBContext dbContext,
                                                                             ITransactionContext transactionContext,
                                                                             IObterDataHoraBD obterDataHoraBD,
                                                                             IObterDadosUsuario obterDadosUsuario,
                                                                             IGravarAtualizarLiberacao gravarAtualizarLiberacao);
    }
}
