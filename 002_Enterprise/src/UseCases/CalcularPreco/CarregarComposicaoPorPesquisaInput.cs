namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso CarregarComposicaoPorPesquisa.
/// </summary>
public record CarregarComposicaoPorPesquisaInput
{
    /// <summary>
    /// OID da pesquisa de preço cuja composição será carregada.
    /// </summary>
    public int OidPesquisa { get; set; }
}
