namespace Enterprise.UseCases.Produto;

/// ============================================ CADASTRAR IMAGEM PRODUTO API [INPUT] ==============================================
public record CadastrarImagemProdutoInput
{
    /// <summary>
    ///     Oid do usuário que está executando a operação.
    /// </summary>
    public int OidUsuario { get; set; }

    /// <summary>
    ///     Código do produto.
    /// </summary>
    public string? CodigoProduto { get; set; }

    /// <summary>
    ///     Nome da Imagem. Capacidade até 30 caracteres.
    /// </summary>
    public string? Nome { get; set; }

    /// <summary>
    ///     Caminho da Imagem. Capacidade máxima 254 caracteres.
    /// </summary>
    public string? CaminhoImagem { get; set; }

    /// <summary>
    ///     Ordem.
    /// </summary>
    public int? Ordem { get; set; }
}

/// ============================================ CADASTRAR IMAGEM PRODUTO API [OUTPUT] ==============================================
public record CadastrarImagemProdutoOutput
{
    /// <summary>
    ///     Contém informações relativa a imagem do produto incluída.
    /// </summary>
    public Contratos.ImagemProdutoOutput? ImagemProduto { get; set; }
}
