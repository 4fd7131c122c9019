namespace DradeLia.Wpf.Configuracao;

/// <summary>Conversões pequenas de inteiros vindos do INI, com fallback padrão.</summary>
public static class InterpretadorDeInteiros
{
    /// <summary>Inteiro maior ou igual a 1, ou <paramref name="padrao" /> quando inválido.</summary>
    public static int PositivoOuPadrao(string? texto, int padrao)
        => int.TryParse(texto?.Trim(), out var valor) && valor >= 1 ? valor : padrao;

    /// <summary>Casas decimais de quantidade e valor; entre 1 e 4, padrão 4.</summary>
    public static int CasasDecimais(string? texto)
        => int.TryParse(texto?.Trim(), out var valor) && valor is >= 1 and <= 4 ? valor : 4;
}
