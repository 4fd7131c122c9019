/*
 * Validates a state tax registration from the Input alone, so no database context is needed.
 */
using static Enterprise.UseCases.InscricaoEstadual.ValidarInscricaoEstadual;
namespace Enterprise.UseCases.InscricaoEstadual;

public interface IValidarInscricaoEstadual
{
    ResultadoOperacao<Output> Executar(Input input);
}
