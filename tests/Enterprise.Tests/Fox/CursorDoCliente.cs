using Enterprise.Fox;

namespace Enterprise.Tests.Fox;

/// <summary>
/// Lê um CursorFox como o cliente FoxPro lê: configura as colunas na ordem do cursor e copia os blocos de valores.
/// </summary>
internal static class CursorDoCliente
{
    public static List<object[]> Ler(ResultadoOperacaoFox resultado, params string[] colunas)
    {
        var cursor = (CursorFox)resultado.Resultado;
        var linhas = new List<object[]>();
        // With zero total records the list comes back empty before any column setup or block
        // fetch.
        if (cursor.NumeroRegistrosTotal == 0)
            return linhas;

        cursor.ConfigurarColunasEObterValores(colunas);
        while (cursor.PegarProximoBloco())
            for (int linha = 0; linha < cursor.NumeroRegistros; linha++)
                linhas.Add(cursor.Valores.Skip(linha * cursor.NumeroColunas).Take(cursor.NumeroColunas).ToArray());
        return linhas;
    }

    /// <summary>Vetor como o FoxPro passa por COM (SAFEARRAY com índices a partir de 1), uma linha por item.</summary>
    public static object VetorFox(params object[][] linhas)
    {
        int colunas = linhas[0].Length;
        // Both dimensions start at index 1, hence i + 1 and j + 1. The width comes from the first
        // row, so every row must be that long.
        var vetor = Array.CreateInstance(typeof(object), new[] { linhas.Length, colunas }, new[] { 1, 1 });
        for (int i = 0; i < linhas.Length; i++)
            for (int j = 0; j < colunas; j++)
                vetor.SetValue(linhas[i][j], i + 1, j + 1);
        return vetor;
    }
}
