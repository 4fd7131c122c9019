using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso AltetarComposicao.
/// </summary>
public record AlterarComposicaoInput
{
    /// <summary>
    /// Composições.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();

    /// <summary>
    /// OID do item a ser modificado.
    /// </summary>
    public int OidTipoPesquisa { get; set; }

    /// <summary>
    /// Novo valor para o item.
    /// </summary>
    public decimal Valor { get; set; }
}
