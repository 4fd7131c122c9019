/*
 * Gives report R0016 its own record type, inheriting every filter member of FiltrosResumoDeSaida
 * unchanged.
 */
using Enterprise.Datasets.Venda.ResumoDeSaida;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0016 : FiltrosResumoDeSaida { }
