/*
 * Input whose three integers decide which branch VerificarDocumentoProcessado takes.
 */
namespace Enterprise.UseCases.Recebimento;

public record VerificarDocumentoProcessadoInput
{
    public int OidAtoFinanceiro { get; set; }
    public int QuantidadeRecebidos { get; set; }
    public int QuantidadeSelecionada { get; set; }
}
