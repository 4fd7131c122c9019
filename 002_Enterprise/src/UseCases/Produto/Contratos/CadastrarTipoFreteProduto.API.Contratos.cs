namespace Enterprise.UseCases.Produto;

#region [API]

#region [Input]

/// <summary>
/// Input API da operação Cadastrar Tipo de Frete
/// </summary>
public sealed record CadastrarTipoFreteProdutoInput
{
    /// <summary>
    /// Número do Oid do Usuário na tabela ´Usuario´ do banco de dados
    /// </summary>
    public int OidUsuario { get; set; }

    /// <summary>
    /// Código do Produto
    /// </summary>
    public string? CodigoProduto { get; set; }

    /// <summary>
    /// Identificador único do Tipo de Frete
    /// </summary>
    public int IDTipoDeFrete { get; set; }
}
#endregion [Input]

#region [Output]

/// <summary>
/// Output da API cadastrar Tipo de Frete do Produto
/// </summary>
public sealed record CadastrarTipoFreteProdutoOutput
{
    /// <summary>
    /// Identificador único da tabela TipoFreteProduto.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// Código do Produto
    /// </summary>
    public string? CodigoProduto { get; set; }

    /// <summary>
    /// Identificador único do Tipo de Frete.
    /// </summary>
    public int IDTipoDeFrete { get; set; }
}

#endregion [Output]

#endregion [API]
