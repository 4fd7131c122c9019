using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso ExisteComposicao.
/// </summary>
public record ExisteComposicaoInput
{
    /// <summary>
    /// Composições.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();

    /// <summary>
    /// OID do item procurado.
    /// </summary>
    public int OidTipoPesquisa { get; set; }
}
