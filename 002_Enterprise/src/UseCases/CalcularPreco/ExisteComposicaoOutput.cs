namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso ExisteComposicao.
/// </summary>
public record ExisteComposicaoOutput
{
    /// <summary>
    /// Posição (índice) do item nas composições; -1 quando não existe.
    /// </summary>
    public int Posicao { get; set; }
}
