namespace Enterprise.UseCases.Produto;

/// <summary>
/// Request to add a video to a product. The validations cap Nome at 30 characters and URL at 254.
/// </summary>
public record CadastrarVideoProdutoInput
{
    /// <summary>
    /// Oid do usuário que é responsável pelo registro do log das operações
    /// </summary>
    public int OidUsuario { get; set; }

    /// <summary>
    /// Código do produto que será registrado
    /// </summary>
    public string CodigoProduto { get; set; }

    /// <summary>
    /// Nome do vídeo a ser incluído.
    /// </summary>
    public string Nome { get; set; }

    /// <summary>
    /// URL do vídeo a ser incluído
    /// </summary>
    public string URL { get; set; }
}
