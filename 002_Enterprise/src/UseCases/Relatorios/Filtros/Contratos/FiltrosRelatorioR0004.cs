/*
 * Filter values for report R0004: a non-nullable start and end date.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public record FiltrosRelatorioR0004
{
    public DateTime dataInicial { get; set; }
    public DateTime dataFinal { get; set; }
}
