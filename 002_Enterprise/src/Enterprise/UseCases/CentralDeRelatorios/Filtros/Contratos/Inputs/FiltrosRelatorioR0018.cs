/*
 * Gives report R0018 its own record type, adding nothing to the members inherited from
 * FiltrosRegistroDeEntrada.
 */
using Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0018 : FiltrosRegistroDeEntrada { }
