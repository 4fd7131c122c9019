namespace DradeLia.Wpf.Infra;

/// <summary>Resultado de uma rodada de limpeza de temporários (e de logs antigos).</summary>
public sealed record ResultadoDaLimpeza(int Pastas, int Arquivos, long Bytes, int Falhas)
{
    /// <summary>
    /// Zero for Somar: adding Vazio leaves a result unchanged.
    /// </summary>
    public static readonly ResultadoDaLimpeza Vazio = new(0, 0, 0, 0);

    /// <summary>
    /// Looks only at deleted folders and files. Bytes and failures do not count.
    /// </summary>
    public bool ApagouAlgo => Pastas > 0 || Arquivos > 0;

    public ResultadoDaLimpeza Somar(ResultadoDaLimpeza outro) => new(
        Pastas + outro.Pastas, Arquivos + outro.Arquivos, Bytes + outro.Bytes, Falhas + outro.Falhas);
}
