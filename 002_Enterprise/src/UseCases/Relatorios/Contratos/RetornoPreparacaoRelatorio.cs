/*
 * Record holding one settable string, the report GUID.
 */
namespace Enterprise.UseCases.Relatorios.Contratos;

public record OutputGUIDRelatorio
{
    public string GUIDRelatorio { get; set; }
}
