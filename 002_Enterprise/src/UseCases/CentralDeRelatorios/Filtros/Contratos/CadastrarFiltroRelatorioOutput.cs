/*
 * Holds the Id of a newly saved report filter.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;

public record CadastrarFiltroRelatorioOutput
{
    public int Id { get; set; }
}
