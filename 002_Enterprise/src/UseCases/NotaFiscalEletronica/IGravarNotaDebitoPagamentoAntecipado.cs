/*
 * Records a debit note for an advance payment. Each collaborator arrives per call: the database
 * and transaction contexts, the IVerificarTpoEmiteNotaFiscalEletronica check, a new order-number
 * source, a unique-key changer and IObterDataHoraBD.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using static Enterprise.UseCases.NotaFiscalEletronica.GravarNotaDebitoPagamentoAntecipado;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public interface IGravarNotaDebitoPagamentoAntecipado
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica,
        IObterNovoNumeroOrdem obterNovoNumeroOrdem,
        IAlterarChaveUnica alterarChaveUnica,
        IObterDataHoraBD obterDataHoraBD);
}
