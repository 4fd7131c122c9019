namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso BuscarBaseCalcComposicao.
/// </summary>
public record BuscarBaseCalcComposicaoOutput
{
    /// <summary>
    /// Percentual de base de cálculo do IPI.
    /// </summary>
    public decimal PercBaseCalcIpi { get; set; }
}
