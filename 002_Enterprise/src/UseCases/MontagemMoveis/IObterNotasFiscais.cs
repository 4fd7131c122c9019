/*
 * The Input and Output here belong to ObterNotasFiscaisPendentesPrevisaoMontagem, not to a class
 * named like this interface.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisPendentesPrevisaoMontagem;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterNotasFiscais
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
