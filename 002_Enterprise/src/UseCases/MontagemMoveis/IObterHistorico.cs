/*
 * Returns the assembly history for an Input as ObterHistorico.Output, read through the passed
 * context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterHistorico;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterHistorico 
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
