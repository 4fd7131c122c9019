/*
 * Lists invoices for assembly and returns ObterNotasFiscaisMontagem.Output read through the
 * supplied database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisMontagem;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterNotasFiscaisMontagem 
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
