/*
 * Gives report R000A its own record type, adding nothing to the filter members inherited from
 * FiltrosRegistroDeEntrada.
 */
using Enterprise.Datasets.Compras;
using Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public record FiltrosRelatorioR000A : FiltrosRegistroDeEntrada { }
