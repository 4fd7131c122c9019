/*
 * Adds no members; all of its filters come from FiltrosResumoDeIcms.
 */
using Enterprise.Datasets.LivroFiscal;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public record FiltrosRelatorioR0021 : FiltrosResumoDeIcms
    {
    }
}
