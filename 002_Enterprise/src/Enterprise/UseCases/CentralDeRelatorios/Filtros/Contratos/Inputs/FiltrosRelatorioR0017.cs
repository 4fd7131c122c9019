/*
 * Gives report R0017 its own record type, adding nothing to the members inherited from
 * FiltrosComunsRegistroSaida.
 */
using Enterprise.Datasets.LivroFiscal.RegistroDeSaida;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0017 : FiltrosComunsRegistroSaida
{
}
