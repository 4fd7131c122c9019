namespace Enterprise.UseCases.MuWhatsapp;

/// <summary>
/// Representa o estado atual da sessao no MuWhatsapp e, quando aplicavel, o QR Code para autenticacao.
/// </summary>
public record StatusSessaoWhatsappOutput
{
    /// <summary>
    /// Holds the session state; no default is assigned, so it stays null until set.
    /// </summary>
    public string StatusSessao { get; set; }

    /// <summary>
    /// QR Code em base64 para autenticacao.
    /// </summary>
    public string QRCodeBase64 { get; set; }
}
