/*
 * Shapes the PAF NFC-e payment-means listing as a wrapper record with one entry per invoice. Each
 * entry ties the invoice's date, model, number and series to its document, customer, card
 * administrator and invoice value.
 */
namespace Enterprise.UseCases.OperadorCaixa;

public record PAFNFCeListarMeiosDePagamentoOutput
{
    public List<MeiosDePagamentoOutput> MeiosPagto { get; set; } = null!;
}

public record MeiosDePagamentoOutput
{
    public DateTime DataEmissaoNF { get; set; }
    public string CodigoDocumento { get; set; } = null!;
    public string ModeloNF { get; set; } = null!;
    public string NumNota { get; set; } = null!;
    public string Serie { get; set; } = null!;
    public int OidTipoDocumento { get; set; }
    public string Documento { get; set; } = null!;
    public int OidCliente { get; set; }
    public string AdministradoraCartao { get; set; } = null!;
    public string CPFCNPJCliente { get; set; } = null!;
    public decimal ValorNotaFiscal { get; set; }
    public int NaoTributado { get; set; }
}
