/*
 * Holds the client fields for an obra; each is nullable or a string, so any of them may be left
 * unset.
 */
namespace Enterprise.UseCases.Obra;
public record DadosClienteObraInput
{
    public int? OidClienteProprietario { get; set; }
    public int? OidEnderecoClienteProprietario { get; set; }
    public string Rota { get; set; }
    public decimal? AreaTerreno { get; set; }
    public decimal? AreaConstruida { get; set; }
    public decimal? AreaReformada { get; set; }
}
