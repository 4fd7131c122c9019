/*
 * Pairs an int idFase with dataReferencia, a plain string whose format nothing here checks.
 */
namespace Enterprise.UseCases.Obra;
public record FaseObraObra
{
    public int idFase { get; set; }
    public string dataReferencia { get; set; }
}
