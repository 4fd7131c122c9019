/*
 * Builds a self-contained HTML page for paying a deferred PIX charge, gives it a file name and
 * stores it. MontarHtml fills one interpolated template with the encoded customer data, the
 * formatted due date and value, and the copy-and-paste code in a read-only textarea, along with
 * inline CSS and a script for the copy button. MontarNomeArquivo builds the name from the order
 * number, the due date and a reduced customer name. Salvar takes that HTML and name and hands them
 * to Utils.ArmazenamentoArquivos under the "pix-a-prazo/html" folder, which
 * ObterPastaArmazenamento also uses. The only shared state is a read-only culture.
 */
using System.Globalization;
using System.Net;
using System.Text;

namespace Enterprise.UseCases.Mensageria.PixAPrazo;

/// <summary>
/// Input for MontarHtml; any string may be null and is shown as "-" or empty text, and a null
/// DataVencimento is shown as "-".
/// </summary>
public class PixPrazoHtmlDados
{
    public string NomeCliente { get; set; }
    public int NumeroPedido { get; set; }
    public DateTime? DataVencimento { get; set; }
    public decimal Valor { get; set; }
    public string NomeBeneficiario { get; set; }
    public string PixCopiaECola { get; set; }
}

public static class PixPrazoHtmlBuilder
{
    /// <summary>
    /// Read-only pt-BR culture used only for the currency value; dates use an explicit pattern with
    /// the invariant culture, so they depend neither on this nor on the thread's culture.
    /// </summary>
    private static readonly CultureInfo CulturaBrasil = new CultureInfo("pt-BR");

    /// <summary>
    /// Nome do arquivo HTML no formato "Pedido{numero}-Vencimento{data}-Cliente{nome}.html".
    /// </summary>
    public static string MontarNomeArquivo(int numeroPedido, DateTime? dataVencimento, string nomeCliente)
    {
        // The due date goes in as yyyy-MM-dd with the invariant culture, so names sort by date and
        // never contain slashes; without a date the segment reads "sem-vencimento".
        var dataFormatada = dataVencimento?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            ?? "sem-vencimento";

        var nomeClienteLimpo = SanitizarNomeArquivo(nomeCliente);

        // Example: order 123, no due date and customer "Ação 2" give
        // "Pedido123-Vencimentosem-vencimento-ClienteAcao2.html".
        return $"Pedido{numeroPedido}-Vencimento{dataFormatada}-Cliente{nomeClienteLimpo}.html";
    }

    /// <summary>
    /// Reduces a name to letters and digits for use in a file name; null, empty or whitespace-only
    /// input becomes "SemNome".
    /// </summary>
    private static string SanitizarNomeArquivo(string texto)
    {
        if (string.IsNullOrWhiteSpace(texto))
        {
            return "SemNome";
        }

        // FormD splits an accented letter into a base letter plus combining marks, so the loop can
        // drop the marks and keep the base: "ç" becomes "c" and "ã" becomes "a".
        var normalizado = texto.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder();

        foreach (var c in normalizado)
        {
            var categoria = CharUnicodeInfo.GetUnicodeCategory(c);

            if (categoria == UnicodeCategory.NonSpacingMark)
            {
                continue;
            }

            // Spaces, punctuation and symbols are dropped; char.IsLetterOrDigit accepts any
            // Unicode letter, so non-Latin letters stay, while surrogate halves fail the test and
            // are removed.
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
            }
        }

        var resultado = sb.ToString();

        // The 60-character cut comes after filtering, as in "Ação 2" to "Acao2"; input of only
        // symbols, such as "!!!", passes the whitespace check but yields an empty string here, not
        // "SemNome".
        return resultado.Length > 60
            ? resultado[..60]
            : resultado;
    }

    public static string MontarHtml(PixPrazoHtmlDados dados)
    {
        if (dados == null)
        {
            throw new ArgumentNullException(nameof(dados));
        }

        // Shown as dd/MM/yyyy; the invariant culture keeps "/" as the separator whatever the
        // server culture; null prints "-".
        var vencimento = dados.DataVencimento?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
            ?? "-";

        // "C" with pt-BR gives the R$ symbol, a period for thousands and a comma for decimals, so
        // 1234.5 shows as 1.234,50 after the symbol; it is HTML-encoded where it is inserted.
        var valor = dados.Valor.ToString("C", CulturaBrasil);

        // The code is encoded before it goes inside the textarea; the browser decodes entities in
        // textarea content, so pixCode.value in the script, and the copied text, equal the
        // original string. A null code gives an empty box.
        var pixCodigo = WebUtility.HtmlEncode(dados.PixCopiaECola ?? string.Empty);

        // In this $@ string every literal brace in the CSS and script must be doubled and every
        // quote written as "", or it is read as an interpolation hole or the end of the string.
        // The button first tries navigator.clipboard.writeText; if that throws, it selects the
        // textarea, calls document.execCommand("copy") and writes the success text or a
        // manual-copy hint into the aria-live paragraph. The customer and beneficiary names are
        // encoded; the order number and the formatted date are inserted as they are.
        return $@"<!DOCTYPE html>
<html lang=""pt-BR"">
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">

    <title>Pagamento PIX - Pedido {dados.NumeroPedido}</title>

    <style>
        * {{
            box-sizing: border-box;
        }}

        body {{
            margin: 0;
            padding: 24px;
            background-color: #f4f5f7;
            color: #252525;
            font-family: Arial, Helvetica, sans-serif;
        }}

        .container {{
            width: 100%;
            max-width: 560px;
            margin: 0 auto;
            overflow: hidden;
            background-color: #ffffff;
            border: 1px solid #dddddd;
            border-radius: 12px;
        }}

        .header {{
            padding: 24px;
            text-align: center;
            border-bottom: 1px solid #eeeeee;
        }}

        .header h1 {{
            margin: 0 0 8px;
            font-size: 24px;
        }}

        .header p {{
            margin: 0;
            color: #666666;
            font-size: 14px;
        }}

        .content {{
            padding: 24px;
        }}

        .payment-info {{
            margin-bottom: 24px;
            border: 1px solid #e5e5e5;
            border-radius: 8px;
        }}

        .info-row {{
            display: flex;
            justify-content: space-between;
            gap: 16px;
            padding: 12px 16px;
            border-bottom: 1px solid #eeeeee;
        }}

        .info-row:last-child {{
            border-bottom: none;
        }}

        .info-label {{
            color: #666666;
        }}

        .info-value {{
            font-weight: bold;
            text-align: right;
        }}

        .amount {{
            font-size: 22px;
        }}

        .pix-code h2 {{
            margin: 0 0 8px;
            font-size: 18px;
        }}

        .pix-code p {{
            margin: 0 0 12px;
            color: #666666;
            font-size: 14px;
        }}

        .pix-code textarea {{
            width: 100%;
            min-height: 150px;
            padding: 12px;
            resize: vertical;
            /* break-all quebra o codigo em qualquer caractere, de forma uniforme.
               overflow-wrap:anywhere respeitaria hifens e barras do BR Code, produzindo
               linhas irregulares e dando a impressao de que o codigo esta cortado. */
            word-break: break-all;
            white-space: pre-wrap;
            border: 1px solid #cccccc;
            border-radius: 8px;
            background-color: #f8f8f8;
            color: #333333;
            font-family: ""Courier New"", Courier, monospace;
            font-size: 14px;
            line-height: 1.6;
            letter-spacing: 0.5px;
        }}

        .copy-button {{
            width: 100%;
            margin-top: 12px;
            padding: 14px;
            cursor: pointer;
            border: none;
            border-radius: 8px;
            background-color: #166534;
            color: #ffffff;
            font-size: 16px;
            font-weight: bold;
        }}

        .copy-message {{
            min-height: 20px;
            margin: 10px 0 0;
            color: #166534;
            text-align: center;
            font-size: 14px;
        }}

        .fallback {{
            margin-top: 24px;
            padding: 16px;
            border-left: 4px solid #1d4ed8;
            background-color: #eff6ff;
            border-radius: 8px;
            font-size: 14px;
            line-height: 1.55;
        }}

        .fallback h2 {{
            margin: 0 0 10px;
            font-size: 16px;
        }}

        .fallback ol {{
            margin: 10px 0 0;
            padding-left: 20px;
        }}

        .fallback li {{
            margin-bottom: 6px;
        }}

        .warning {{
            margin-top: 24px;
            padding: 14px;
            border-left: 4px solid #d97706;
            background-color: #fff7ed;
            font-size: 14px;
            line-height: 1.5;
        }}

        .footer {{
            padding: 20px 24px;
            background-color: #f7f7f7;
            color: #666666;
            text-align: center;
            font-size: 12px;
            line-height: 1.5;
        }}

        @media (max-width: 480px) {{
            body {{
                padding: 12px;
            }}

            .header,
            .content {{
                padding: 18px;
            }}

            .info-row {{
                display: block;
            }}

            .info-value {{
                margin-top: 4px;
                text-align: left;
            }}
        }}
    </style>
</head>

<body>
    <main class=""container"">
        <header class=""header"">
            <h1>Pagamento via PIX</h1>
            <p>PIX a Prazo referente à sua compra</p>
        </header>

        <section class=""content"">
            <div class=""payment-info"">
                <div class=""info-row"">
                    <span class=""info-label"">Cliente</span>
                    <span class=""info-value"">{WebUtility.HtmlEncode(dados.NomeCliente ?? "-")}</span>
                </div>

                <div class=""info-row"">
                    <span class=""info-label"">Pedido</span>
                    <span class=""info-value"">{dados.NumeroPedido}</span>
                </div>

                <div class=""info-row"">
                    <span class=""info-label"">Vencimento</span>
                    <span class=""info-value"">{vencimento}</span>
                </div>

                <div class=""info-row"">
                    <span class=""info-label"">Valor</span>
                    <span class=""info-value amount"">{WebUtility.HtmlEncode(valor)}</span>
                </div>
            </div>

            <div class=""pix-code"">
                <h2>PIX Copia e Cola</h2>

                <p>
                    Copie o código abaixo e utilize a opção PIX Copia e Cola
                    no aplicativo do seu banco.
                </p>

                <textarea
                    id=""pixCode""
                    readonly
                    aria-label=""Código PIX Copia e Cola""
                >{pixCodigo}</textarea>

                <button
                    id=""copyButton""
                    class=""copy-button""
                    type=""button""
                >
                    Copiar código PIX
                </button>

                <p
                    id=""copyMessage""
                    class=""copy-message""
                    aria-live=""polite""
                ></p>
            </div>

            <div class=""fallback"">
                <h2>O botão não copiou? Copie manualmente</h2>

                <p style=""margin:0;"">
                    Alguns navegadores e aplicativos bloqueiam a cópia automática ao abrir
                    arquivos como este. Se, ao tocar no botão, não aparecer a mensagem de
                    confirmação, copie o código direto da caixa acima:
                </p>

                <ol>
                    <li>Toque e segure sobre o código na caixa acima.</li>
                    <li>Use a opção <strong>Selecionar tudo</strong> e depois <strong>Copiar</strong>.</li>
                </ol>

                <p style=""margin:10px 0 0;"">
                    Confira se copiou o código <strong>inteiro</strong>, do começo ao fim.
                    Um código incompleto é recusado pelo aplicativo do banco.
                </p>
            </div>

            <div class=""warning"">
                <strong>Atenção:</strong>
                ao colar o código, o aplicativo do seu banco exibe o valor e quem vai
                receber. Confira esses dados antes de confirmar o pagamento.
            </div>
        </section>

        <footer class=""footer"">
            <strong>{WebUtility.HtmlEncode(dados.NomeBeneficiario ?? string.Empty)}</strong><br>
            Em caso de dúvidas, entre em contato pelos canais oficiais da empresa.
            <br><br>
            Caso o pagamento já tenha sido realizado, desconsidere este arquivo.
        </footer>
    </main>

    <script>
        const copyButton = document.getElementById(""copyButton"");
        const pixCode = document.getElementById(""pixCode"");
        const copyMessage = document.getElementById(""copyMessage"");

        copyButton.addEventListener(""click"", async function () {{
            try {{
                await navigator.clipboard.writeText(pixCode.value);
                copyMessage.textContent = ""Código PIX copiado com sucesso."";
            }} catch {{
                pixCode.select();
                pixCode.setSelectionRange(0, pixCode.value.length);

                const copied = document.execCommand(""copy"");

                copyMessage.textContent = copied
                    ? ""Código PIX copiado com sucesso.""
                    : ""Selecione o código e copie manualmente."";
            }}
        }});
    </script>
</body>
</html>";
    }

    /// <summary>
    /// Saves through Utils.ArmazenamentoArquivos under "pix-a-prazo/html", passing the content last
    /// even though it comes first here, and returns whatever that call returns.
    /// </summary>
    public static string Salvar(string html, string nomeArquivo)
    {
        return Utils.ArmazenamentoArquivos.Salvar("pix-a-prazo/html", nomeArquivo, html);
    }

    /// <summary>
    /// Uses the same "pix-a-prazo/html" literal as Salvar; changing only one would make the two
    /// refer to different folders.
    /// </summary>
    public static string ObterPastaArmazenamento()
    {
        return Utils.ArmazenamentoArquivos.ObterPasta("pix-a-prazo/html");
    }
}
