/*
 * Filters for report R0006, reusing FiltrosRegistroDeInventario with nothing added.
 */
using Enterprise.Datasets.Estoque;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public record FiltrosRelatorioR0006 : FiltrosRegistroDeInventario
{

}
