/*
 * Obtains UTC time-zone data for an Input, returning ObterFusoHorarioUTC.Output through the passed
 * database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Filial.ObterFusoHorarioUTC;

namespace Enterprise.UseCases.Filial;

public interface IObterFusoHorarioUTC
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
