namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Entrada do caso de uso AtualizarPesquisa.
/// </summary>
public record AtualizarPesquisaInput
{
    /// <summary>
    /// OID da pesquisa a ser atualizada.
    /// </summary>
    public int OidPesquisa { get; set; }

    /// <summary>
    /// Preço Inicial.
    /// </summary>
    public decimal PrecoInicial { get; set; }

    /// <summary>
    /// Preço NF Compra.
    /// </summary>
    public decimal PrecoNFCompra { get; set; }

    /// <summary>
    /// Preço de Custo.
    /// </summary>
    public decimal PrecoCusto { get; set; }

    /// <summary>
    /// Preço Margem Zero.
    /// </summary>
    public decimal PrecoMargemZero { get; set; }

    /// <summary>
    /// Preço de Venda.
    /// </summary>
    public decimal PrecoVenda { get; set; }
}
