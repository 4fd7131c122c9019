/*
 * Gives report R0015 its own record type, inheriting every filter member of FiltrosResumoDeSaida
 * unchanged.
 */
using Enterprise.Datasets.Venda.ResumoDeSaida;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0015 : FiltrosResumoDeSaida { }
