/*
 * Gives report R0011 its own record type, inheriting every filter member of
 * FiltrosFaturamentoPendente unchanged.
 */
using Enterprise.Datasets.Logistica;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0011 : FiltrosFaturamentoPendente { }
