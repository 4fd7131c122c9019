/*
 * CIAP calculation contract that receives the context, the transaction and both
 * IObterQueryNotasFiscaisApuracaoCiap and IObterDataHoraBD as arguments, returning its Output in
 * ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.AtivoFixo
{
    public interface IApurarValoresCiap
    {
        ResultadoOperacao<ApurarValoresCiap.Output> Executar(ApurarValoresCiap.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap, IObterDataHoraBD obterDataHoraBD);
    }
}
