/*
 * Searches for an invoice in the assembly flow and returns ProcurarNotaFiscal.Output through the
 * passed context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ProcurarNotaFiscal;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IProcurarNotaFiscal
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
