/*
 * Helpers used by the messaging event use cases. They build E000A validation errors and check and
 * parse quiet-hour strings in hh:mm form. They also derive an upper-case internal name from an id
 * and a name, and find the masks of a known event type by its internal name.
 * ValidarHorarioSilencio and ParseHoraSilencio use the same format, so a value that validates also
 * parses.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.Mensageria;

namespace Enterprise.UseCases.Mensageria.EventoMensageria;

public static class EventoMensageriaUtils
{
    /// <summary>
    /// In GerarNomeInterno, any run of whitespace becomes a single underscore. CaracteresInvalidos
    /// then drops everything outside ASCII letters, digits and underscore.
    /// </summary>
    private static readonly Regex Espacos = new(@"\s+", RegexOptions.Compiled);
    private static readonly Regex CaracteresInvalidos = new("[^A-Za-z0-9_]", RegexOptions.Compiled);

    public static ResultadoOperacao<T> ErroValidacao<T>(string mensagem)
    {
        return new ResultadoOperacao<T>
        {
            Resultado = default!,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    { "%mensagem", mensagem }
                })
            }
        };
    }

    /// <summary>
    /// Returns null when both times are blank or both parse; otherwise it returns the message for
    /// the first problem found. Start and end are not compared, so an overnight window such as
    /// 22:00 to 06:00 is accepted.
    /// </summary>
    public static string? ValidarHorarioSilencio(string? horaInicio, string? horaFim)
    {
        bool possuiInicio = string.IsNullOrWhiteSpace(horaInicio) is false;
        bool possuiFim = string.IsNullOrWhiteSpace(horaFim) is false;

        if (possuiInicio && possuiFim is false)
        {
            return "Deve ser informado HoraSilencioFim.";
        }

        if (possuiInicio is false && possuiFim)
        {
            return "Deve ser informado HoraSilencioInicio.";
        }

        if (possuiInicio is false && possuiFim is false)
        {
            return null;
        }

        if (TimeSpan.TryParseExact(horaInicio, @"hh\:mm", CultureInfo.InvariantCulture, out var _) is false)
        {
            return $"HoraSilencioInicio [{horaInicio}] inválido.";
        }

        if (TimeSpan.TryParseExact(horaFim, @"hh\:mm", CultureInfo.InvariantCulture, out var _) is false)
        {
            return $"HoraSilencioFim [{horaFim}] inválido.";
        }

        return null;
    }

    /// <summary>
    /// Blank input and unparseable input both return null, so a caller cannot tell them apart.
    /// ValidarHorarioSilencio reports bad values.
    /// </summary>
    public static TimeSpan? ParseHoraSilencio(string? valor)
    {
        if (string.IsNullOrWhiteSpace(valor))
        {
            return null;
        }

        if (TimeSpan.TryParseExact(valor, @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan resultado) is false)
        {
            return null;
        }

        return resultado;
    }

    /// <summary>
    /// Example: id 12 and nome "Confirmação de pagamento" give "12_Confirmação de pagamento".
    /// Removing accents gives "12_Confirmacao de pagamento", spaces become underscores, and
    /// upper-casing gives "12_CONFIRMACAO_DE_PAGAMENTO". The result is cut to its first 150
    /// characters.
    /// </summary>
    public static string GerarNomeInterno(int id, string? nome)
    {
        string baseTexto = $"{id}_{nome ?? string.Empty}";
        string semAcentos = RemoverAcentos(baseTexto);
        string normalizado = Espacos.Replace(semAcentos.Trim(), "_");
        string limpo = CaracteresInvalidos.Replace(normalizado, string.Empty);
        string final = limpo.ToUpperInvariant();

        if (string.IsNullOrWhiteSpace(final))
        {
            final = id.ToString(CultureInfo.InvariantCulture);
        }

        if (final.Length > 150)
        {
            return final[..150];
        }

        return final;
    }

    public static List<string> ObterMascarasPorNomeInterno(string? nomeInterno)
    {
        if (string.IsNullOrWhiteSpace(nomeInterno))
        {
            return new List<string>();
        }

        // Reflection over ModelosMensagens picks the public static fields declared exactly as
        // TiposEventosModeloMensagem. It returns the first one whose nomeInterno matches ignoring
        // case. No match, or a type with no masks, gives an empty list.
        var tipoEvento = typeof(ModelosMensagens)
            .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(campo => campo.FieldType == typeof(TiposEventosModeloMensagem))
            .Select(campo => (TiposEventosModeloMensagem)campo.GetValue(null)!)
            .FirstOrDefault(item =>
                item is not null &&
                string.Equals(item.nomeInterno, nomeInterno, StringComparison.OrdinalIgnoreCase));

        return tipoEvento?.Mascaras?.ToList() ?? new List<string>();
    }

    private static string RemoverAcentos(string texto)
    {
        if (string.IsNullOrWhiteSpace(texto))
        {
            return string.Empty;
        }

        // FormD splits a letter such as ç into c plus a combining mark. Dropping NonSpacingMark
        // characters and recomposing to FormC keeps only the base letters.
        string formD = texto.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(formD.Length);

        foreach (char caractere in formD)
        {
            UnicodeCategory categoria = CharUnicodeInfo.GetUnicodeCategory(caractere);
            if (categoria != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(caractere);
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }
}
