using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Saída do caso de uso CarregarComposicaoPorPesquisa.
/// </summary>
public record CarregarComposicaoPorPesquisaOutput
{
    /// <summary>
    /// Itens da composição de preço da pesquisa.
    /// </summary>
    public List<ItemComposicao> Composicoes { get; set; } = new();
}
