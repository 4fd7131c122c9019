/*
 * Fills bracketed placeholders in a message template with order data and parses due-date strings.
 * Substituir maps each constant to a formatted value and replaces "[NAME]" tokens in turn.
 * ConverterDataVencimento reads ISO dates first and falls back to culture-dependent parsing.
 */
using System.Globalization;

namespace Enterprise.UseCases.Mensageria.PixAPrazo;

public class PixPrazoMascarasDados
{
    public string NomeCliente { get; set; }
    public int NumeroPedido { get; set; }
    public decimal Valor { get; set; }
    public DateTime? DataVencimento { get; set; }
    public string NomeEmpresa { get; set; }
}

public static class PixPrazoMascaras
{
    /// <summary>
    /// Templates must write these inside square brackets, as "[NOME_CLIENTE]"; bare names are not
    /// replaced.
    /// </summary>
    public const string NOME_CLIENTE = "NOME_CLIENTE";
    public const string NUMERO_PEDIDO = "NUMERO_PEDIDO";
    public const string VALOR_PARCELA = "VALOR_PARCELA";
    public const string DATA_VENCIMENTO = "DATA_VENCIMENTO";
    public const string NOME_EMPRESA = "NOME_EMPRESA";

    private static readonly CultureInfo CulturaBrasil = new CultureInfo("pt-BR");

    public static string Substituir(string texto, PixPrazoMascarasDados dados)
    {
        // A null dados returns the template unchanged, with its tokens still in it.
        if (string.IsNullOrWhiteSpace(texto) || dados == null)
        {
            return texto;
        }

        // N2 with pt-BR formats 1234.5 as 1.234,50, without the R$ symbol that the HTML page adds.
        var valores = new Dictionary<string, string>
        {
            { NOME_CLIENTE, dados.NomeCliente ?? string.Empty },
            { NUMERO_PEDIDO, dados.NumeroPedido.ToString() },
            { VALOR_PARCELA, dados.Valor.ToString("N2", CulturaBrasil) },
            { DATA_VENCIMENTO, dados.DataVencimento?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? string.Empty },
            { NOME_EMPRESA, dados.NomeEmpresa ?? string.Empty }
        };

        foreach (var item in valores)
        {
            // Replace is ordinal and case-sensitive; unknown or lowercase tokens stay in the text.
            texto = texto.Replace($"[{item.Key}]", item.Value);
        }

        return texto;
    }

    public static DateTime? ConverterDataVencimento(string dataVencimento)
    {
        if (string.IsNullOrWhiteSpace(dataVencimento))
        {
            return null;
        }

        if (DateTime.TryParseExact(
            dataVencimento,
            "yyyy-MM-dd",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime dataIso))
        {
            return dataIso;
        }

        // The fallback uses the current culture, so the order of day and month depends on the
        // thread; null is returned when both attempts fail.
        if (DateTime.TryParse(dataVencimento, out DateTime data))
        {
            return data;
        }

        return null;
    }
}
