/*
 * Lists completed assemblies for an Input and returns ObterMontagensRealizadas.Output through the
 * passed context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterMontagensRealizadas;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterMontagensRealizadas
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
