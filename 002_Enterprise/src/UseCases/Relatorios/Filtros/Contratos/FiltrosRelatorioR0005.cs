/*
 * Filters for report R0005, reusing the physical stock position dataset's filter fields unchanged.
 */
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public record FiltrosRelatorioR0005 : PosicaoFisicaEstoqueDataSet.FiltrosPosicaoFisicaDeEstoque
{

}
