namespace Enterprise.UseCases.Produto.Contratos;


/// <summary>
/// Define a entidade de saida para a listagem de produtos
/// </summary>
public record ProdutosListarOutput()
{

    /// <summary>
    /// Equality covers every settable property, so changing one after hashing this record breaks
    /// dictionary or set lookups.
    /// </summary>
    public string? CodigoProduto
    {
        get;
        set;
    }

    public string? ClasseProduto
    {
        get;
        set;
    }
    public string? DescricaoCurta
    {
        get;
        set;
    }
    public string? DescricaoLonga
    {
        get;
        set;
    }
    public int? OidFornecedor
    {
        get;
        set;
    }



}
