/*
 * Contract for GravarAtualizarLiberacao that receives a transaction context and IObterDataHoraBD
 * on each call. ILiberarBloqueioProcessamentoNotas takes an implementation of it as a
 * collaborator.
 */
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.ControleLiberacao
{
    public interface IGravarAtualizarLiberacao
    {
        ResultadoOperacao<GravarAtualizarLiberacao.Output> Executar(GravarAtualizarLiberacao.Input input,
                                                                    EnterpriseDBContext dbContext,
                                                                    ITransactionContext transactionContext,
                                                                    IObterDataHoraBD obterDataHoraBD);
    }
}
