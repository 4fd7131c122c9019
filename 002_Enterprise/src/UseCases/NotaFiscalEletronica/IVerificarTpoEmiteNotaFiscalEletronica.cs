/*
 * Checks through the database context whether the Input's Tpo emits electronic invoices, and
 * returns VerificarTpoEmiteNotaFiscalEletronica.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.NotaFiscalEletronica.VerificarTpoEmiteNotaFiscalEletronica;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public interface IVerificarTpoEmiteNotaFiscalEletronica
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
