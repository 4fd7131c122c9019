/*
 * Name, filter text and user Oid supplied when saving a report filter.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;

public record DadosSalvarFiltroRelatorioInput
{
    public string nome { get; set; }
    public string filtro { get; set; }
    public int oidUsuario { get; set; }
}
