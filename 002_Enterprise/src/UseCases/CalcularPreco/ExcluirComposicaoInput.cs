using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso ExcluirComposicao.
/// </summary>
public record ExcluirComposicaoInput
{
    /// <summary>
    /// Composições.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();

    /// <summary>
    /// OID do item a ser excluído.
    /// </summary>
    public int OidTipoPesquisa { get; set; }
}
