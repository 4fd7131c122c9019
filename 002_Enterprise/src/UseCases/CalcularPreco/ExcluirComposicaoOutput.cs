using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso ExcluirComposicao.
/// </summary>
public record ExcluirComposicaoOutput
{
    /// <summary>
    /// Composições após a exclusão.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();

    /// <summary>
    /// Indica se o item foi encontrado e removido.
    /// </summary>
    public bool Removido { get; set; }
}
