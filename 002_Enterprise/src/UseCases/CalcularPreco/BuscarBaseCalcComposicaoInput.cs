using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso buscarBaseCalcComposicao.
/// </summary>
public record BuscarBaseCalcComposicaoInput
{
    /// <summary>
    /// Composições.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();

    /// <summary>
    /// OID do item a ser buscado.
    /// </summary>
    public int OidTipoPesquisa { get; set; }
}
