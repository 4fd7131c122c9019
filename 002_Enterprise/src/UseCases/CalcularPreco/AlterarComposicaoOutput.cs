using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso AlterarComposicao.
/// </summary>
public record AlterarComposicaoOutput
{
    /// <summary>
    /// Composições.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();
}
