/*
 * Input for the consolidation check: a list of documents keyed by OidDocumentoDeOrigem. The other
 * fields only feed the warning message.
 */
namespace Enterprise.UseCases.Recebimento;

public record VerificarArquivoConsolidadoInput
{
    public List<VerificarArquivoConsolidadoInputItem> ReceberVarios { get; set; }
}

public record VerificarArquivoConsolidadoInputItem
{
    public int OidDocumentoDeOrigem { get; set; }
    public string? Codigo { get; set; }
    public string? Tipo { get; set; }
    public string? Filial { get; set; }
    public DateTime Vencimento { get; set; }
    public decimal ValorNominal { get; set; }
}
