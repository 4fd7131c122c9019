/*
 * Gives report R0014 its own record type, inheriting the nested
 * FiltrosPosicaoFisicaDeEstoqueModeloSete record of PosicaoFisicaEstoqueAtualModeloSeteDataSet,
 * unlike the other stock-position reports.
 */
using Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public record FiltrosRelatorioR0014 : PosicaoFisicaEstoqueAtualModeloSeteDataSet.FiltrosPosicaoFisicaDeEstoqueModeloSete { }
