using System.Net;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.MuWhatsapp
{
    /// <summary>
    /// Converte a mensagem em HTML (dos modelos de mensagem / editor) para o texto formatado do WhatsApp:
    /// negrito *texto*, itálico _texto_, tachado ~texto~, monoespaçado ```texto```, quebras de linha
    /// para &lt;br&gt;, parágrafos e itens de lista; as demais tags são removidas e as entidades decodificadas.
    /// </summary>
    public static class HtmlFormatter
    {
        public static string ConverterHtmlParaWhatsapp(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return html;
            }

            string texto = html.Replace("\r\n", "\n");
            texto = Regex.Replace(texto, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"<\s*/\s*(p|div|h[1-6]|ul|ol)\s*>", "\n", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"<\s*li[^>]*>", "• ", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"<\s*/\s*li\s*>", "\n", RegexOptions.IgnoreCase);
            texto = _Envolver(texto, "b|strong", "*");
            texto = _Envolver(texto, "i|em", "_");
            texto = _Envolver(texto, "s|strike|del", "~");
            texto = _Envolver(texto, "code|pre", "```");
            texto = Regex.Replace(texto, @"<[^>]+>", string.Empty);
            texto = WebUtility.HtmlDecode(texto);
            texto = texto.Replace('\u00A0', ' ');
            texto = Regex.Replace(texto, @"[ \t]+\n", "\n");
            texto = Regex.Replace(texto, @"\n{3,}", "\n\n");

            return texto.Trim();
        }

        private static string _Envolver(string texto, string tags, string marcador)
        {
            return Regex.Replace(
                texto,
                @"<\s*(" + tags + @")(\s[^>]*)?>(.*?)<\s*/\s*\1\s*>",
                m => string.IsNullOrWhiteSpace(m.Groups[3].Value) ? m.Groups[3].Value : marcador + m.Groups[3].Value.Trim() + marcador,
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
