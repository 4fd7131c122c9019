using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Enterprise.Utils;

/// <summary>
/// Utilitários de formatação de texto (truncar para o tamanho da coluna, limpar documentos e nomes).
/// </summary>
public static class FormatarTexto
{
    /// <summary>
    /// Corta o texto em <paramref name="tamanhoMaximo"/> caracteres (nulo continua nulo).
    /// </summary>
    public static string TruncarTexto(string texto, int tamanhoMaximo)
    {
        if (texto == null || tamanhoMaximo < 0 || texto.Length <= tamanhoMaximo)
            return texto;

        return texto.Substring(0, tamanhoMaximo);
    }

    /// <summary>
    /// Mantém só letras e dígitos (ex.: CPF "123.456.789-00" vira "12345678900").
    /// </summary>
    public static string RemoverCaracteresEspeciais(this string texto)
    {
        return texto == null ? null : Regex.Replace(texto, @"[^\p{L}\p{N}]", string.Empty);
    }

    public static string RemoverCaracteresNaoNumericos(string texto)
    {
        return texto == null ? null : Regex.Replace(texto, @"\D", string.Empty);
    }

    /// <summary>
    /// Remove a máscara de documentos, telefones e CEP (pontos, traços, barras, parênteses e espaços).
    /// </summary>
    public static string RemoverMascara(string texto)
    {
        return texto == null ? null : Regex.Replace(texto, @"[.\-/()\s]", string.Empty);
    }

    public static string RemoverCaracteresEspeciaisEAcentos(this string texto)
    {
        if (texto == null)
            return null;

        var decomposto = texto.Normalize(NormalizationForm.FormD);
        var semAcentos = new StringBuilder(decomposto.Length);
        foreach (var caractere in decomposto)
            if (CharUnicodeInfo.GetUnicodeCategory(caractere) != UnicodeCategory.NonSpacingMark)
                semAcentos.Append(caractere);

        return Regex.Replace(semAcentos.ToString().Normalize(NormalizationForm.FormC), @"[^A-Za-z0-9\s]", string.Empty);
    }
}
