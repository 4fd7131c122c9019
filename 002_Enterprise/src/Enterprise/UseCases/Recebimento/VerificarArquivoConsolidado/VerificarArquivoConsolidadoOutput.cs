/*
 * Output that lists only the documents found consolidated, each with its origin Oid and message.
 */
namespace Enterprise.UseCases.Recebimento;

public record VerificarArquivoConsolidadoOutput
{
    public List<VerificarArquivoConsolidadoOutputItem> Consolidados { get; set; }
}

public record VerificarArquivoConsolidadoOutputItem
{
    public int OidDocumentoDeOrigem { get; set; }
    public string? Mensagem { get; set; }
}
