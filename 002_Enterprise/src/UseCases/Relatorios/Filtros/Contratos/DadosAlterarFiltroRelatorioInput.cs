/*
 * Name and filter text supplied when altering a saved report filter.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;

public record DadosAlterarFiltroRelatorioInput
{
    public string nome { get; set; }
    public string filtro { get; set; }
}
