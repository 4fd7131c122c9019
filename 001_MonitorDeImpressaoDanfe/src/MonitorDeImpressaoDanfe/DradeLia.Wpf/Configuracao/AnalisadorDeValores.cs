namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// Separa valores digitados em telas: filiais separadas por vírgula e listas
/// de dígitos de numeração ordem (1, 2, 3).
/// </summary>
public static class AnalisadorDeValores
{
    /// <summary>Separa filiais removendo vazios e sobras de aspas.</summary>
    public static IReadOnlyList<string> SepararFiliais(string? texto)
    {
        // Null gives an empty list. For example " '01' , ,02" gives ["01", "02"].
        return (texto ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(f => f.Trim().Trim('\'').Trim())
            .Where(f => f.Length > 0)
            .ToList();
    }

    /// <summary>
    /// Analisa dígitos como <c>1, 2, 3</c> em uma lista de inteiros de um
    /// dígito ou, se algum token não for dígito, devolve a falha.
    /// </summary>
    public static (bool FaixaEhDigitos, IReadOnlyList<int> Digitos) AnalisarFaixa(string? texto)
    {
        var digitos = new List<int>();
        // Blank or null text is a valid range with no digits.
        if (string.IsNullOrWhiteSpace(texto))
        {
            return (true, digitos);
        }

        foreach (var pedaco in texto.Split(','))
        {
            var f = pedaco.Trim().Trim('\'').Trim();
            if (f.Length == 0)
            {
                continue;
            }
            // A token longer than one character, such as "10", rejects the whole text, and the
            // digits collected so far are dropped.
            if (f.Length != 1 || f[0] < '0' || f[0] > '9')
            {
                return (false, Array.Empty<int>());
            }
            var v = f[0] - '0';
            // Repeated digits are skipped and first-seen order is kept, so "3,1,3" gives [3, 1].
            if (!digitos.Contains(v))
            {
                digitos.Add(v);
            }
        }

        return (true, digitos);
    }
}
