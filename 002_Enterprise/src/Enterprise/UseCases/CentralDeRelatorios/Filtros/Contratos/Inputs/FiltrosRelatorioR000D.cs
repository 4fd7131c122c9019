/*
 * Gives report R000D its own record type, inheriting every filter member of
 * FiltrosComprasPendentesAnalitico unchanged.
 */
using Enterprise.Datasets.Compras.ComprasPendentes;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR000D: FiltrosComprasPendentesAnalitico { }
