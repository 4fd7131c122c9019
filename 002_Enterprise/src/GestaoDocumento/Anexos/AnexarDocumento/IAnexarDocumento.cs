/*
 * Attach-document contract taking the input, the EnterpriseDBContext and an ITransactionContext,
 * and returning ResultadoOperacao of AnexarDocumentoOutput.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.Anexo
{
    public interface IAnexarDocumento
    {
        ResultadoOperacao<AnexarDocumentoOutput> Executar(AnexarDocumentoInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
    }
}
