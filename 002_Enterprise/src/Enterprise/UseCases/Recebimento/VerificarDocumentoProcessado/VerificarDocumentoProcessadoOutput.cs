/*
 * Result flag that stays false unless the processed branch sets it.
 */
namespace Enterprise.UseCases.Recebimento;

public record VerificarDocumentoProcessadoOutput
{
    public bool Processado { get; set; }
}
