/*
 * Carries one revenue source's id, code and name in a listing result.
 */
namespace Enterprise.UseCases.FonteReceita;

public record ListarFontesDeReceitaOutput
{
    public int Id { get; set; }
    public string Codigo { get; set; }
    public string Nome { get; set; }
}
