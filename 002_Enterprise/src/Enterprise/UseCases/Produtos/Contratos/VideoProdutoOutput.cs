namespace Enterprise.UseCases.Produto.Contratos;


/// <summary>
/// Define a entidade de saida para os videos de um produto
/// </summary>
public record VideoProdutoOutput()
{
    /// <summary>
    /// When unset, ID stays 0, while the nullable Ordem stays null rather than zero.
    /// </summary>
    public int ID
    {
        get;
        set;
    }

    public string? CodigoProduto
    {
        get;
        set;
    }

    public string? Nome
    {
        get;
        set;
    }
    public string? URL
    {
        get;
        set;
    }
    public int? Ordem
    {
        get;
        set;
    }

}
