/*
 * Generic JSON shape pairing a report's typed filter values with optional sort settings.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros;

public class FiltroRelatorioJson<T>
{
    public T? Filtros { get; set; }
    public Ordenacao? Ordenacao { get; set; }
}

public class Ordenacao
{
    public string? Usuario { get; set; }
    public string? DataInicial { get; set; }
}
