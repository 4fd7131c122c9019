/*
 * Adds nothing to FiltrosGiroDeEstoque, so every filter property is inherited from it.
 */
using Enterprise.Datasets.Estoque.GiroDeEstoque;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public record FiltrosRelatorioR001B : FiltrosGiroDeEstoque
    {
    }
}
