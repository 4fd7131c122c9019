/*
 * Builds the HTML body of the PIX payment email: the message text with line breaks, an optional
 * inline QR Code image and the copy-and-paste code in a selectable monospace block. The layout
 * uses nested presentation tables and inline styles, and every inserted value is HTML-encoded.
 */
using System.Text;
 
using System.Net;
 
namespace Enterprise.UseCases.Mensageria.PixAPrazo;
 
public static class EmailPixPrazoHtmlFormatter
{
    public static string MontarCorpoMensagem(string corpoMensagem, string pixCopiaCola, string qrCodeContentId = null)
    {
        var corpoMensagemHtml = ConverterTextoParaHtml(corpoMensagem);
        var pixCopiaColaHtml = ConverterPixCopiaColaParaHtml(pixCopiaCola);
        // Blank text yields no wrapper div at all, so no empty margin is left above the card.
        var blocoTextoPagamento = string.IsNullOrWhiteSpace(corpoMensagemHtml)
            ? string.Empty
            : $"<div style=\"margin:0 0 18px 0;\">{corpoMensagemHtml}</div>";
        var blocoQrCode = MontarBlocoQrCode(qrCodeContentId);

        return $@"<div style=""font-family:Arial, Helvetica, sans-serif;font-size:14px;line-height:1.5;color:#1f2933;"">
{blocoTextoPagamento}
<table role=""presentation"" width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""border-collapse:separate;border-spacing:0;max-width:720px;"">
  <tr>
    <td style=""background:#f8fafc;border:1px solid #d8dee4;border-radius:8px;padding:0;"">
      <table role=""presentation"" width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""border-collapse:collapse;"">
        <tr>
          <td style=""padding:14px 16px 4px 16px;font-family:Arial, Helvetica, sans-serif;font-size:16px;line-height:1.4;font-weight:bold;color:#172b4d;"">
            Código PIX Copia e Cola
          </td>
        </tr>
        <tr>
          <td style=""padding:0 16px 12px 16px;font-family:Arial, Helvetica, sans-serif;font-size:13px;line-height:1.4;color:#5f6b7a;"">
            Selecione o bloco abaixo para copiar o código. Se preferir, utilize o QR Code.
          </td>
        </tr>
{blocoQrCode}
        <tr>
          <td style=""padding:0 16px 16px 16px;"">
            <div style=""background:#ffffff;border:1px solid #cfd7e2;border-radius:6px;padding:12px 14px;font-family:Consolas, 'Courier New', monospace;font-size:14px;line-height:1.45;color:#111827;word-break:break-all;overflow-wrap:anywhere;user-select:all;"">
              {pixCopiaColaHtml}
            </div>
          </td>
        </tr>
      </table>
    </td>
  </tr>
</table>
</div>";
    }

    private static string ConverterTextoParaHtml(string texto)
    {
        if (string.IsNullOrWhiteSpace(texto))
        {
            return string.Empty;
        }

        // Encoding comes before the replacements so the inserted br tags are not escaped. CRLF is
        // folded to LF first, so "a\r\nb" gives one break, not two.
        return WebUtility.HtmlEncode(texto)
            .Replace("\r\n", "\n")
            .Replace("\n", "<br />");
    }

    /// <summary>
    /// Returns no row when the content id is blank. Otherwise the image points at cid plus the
    /// encoded id, which mail clients resolve to the attachment carrying that Content-ID.
    /// </summary>
    private static string MontarBlocoQrCode(string qrCodeContentId)
    {
        if (string.IsNullOrWhiteSpace(qrCodeContentId))
        {
            return string.Empty;
        }

        var contentId = WebUtility.HtmlEncode(qrCodeContentId);

        return $@"        <tr>
          <td align=""center"" style=""padding:2px 16px 14px 16px;"">
            <img src=""cid:{contentId}"" alt=""QR Code PIX"" width=""180"" height=""180"" style=""display:block;width:180px;height:180px;border:1px solid #d8dee4;border-radius:6px;background:#ffffff;padding:8px;"" />
          </td>
        </tr>";
    }

    /// <summary>
    /// Encodes the code one character at a time and wraps each '.', '/' and ':' in its own inline
    /// span. For example, "a.b" becomes a, a span holding the dot, then b, so the visible text is
    /// unchanged but those characters sit in separate elements.
    /// </summary>
    private static string ConverterPixCopiaColaParaHtml(string pixCopiaCola)
    {
        if (string.IsNullOrEmpty(pixCopiaCola))
        {
            return string.Empty;
        }

        var builder = new StringBuilder();

        foreach (var caractere in pixCopiaCola)
        {
            var caractereHtml = WebUtility.HtmlEncode(caractere.ToString());

            if (DeveSepararParaEvitarAutolink(caractere))
            {
                builder.Append("<span style=\"display:inline;\">");
                builder.Append(caractereHtml);
                builder.Append("</span>");
                continue;
            }

            builder.Append(caractereHtml);
        }

        return builder.ToString();
    }

    private static bool DeveSepararParaEvitarAutolink(char caractere)
    {
        // Only these three characters are wrapped; every other character is appended as plain
        // encoded text.
        return caractere == '.' || caractere == '/' || caractere == ':';
    }
}
