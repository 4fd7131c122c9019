using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto;

/// <summary>
/// Wraps the video row read back from the database after it is saved.
/// </summary>
public record CadastrarVideoProdutoOutput
{
    /// <summary>
    /// Objeto com os dados do vídeo registrado
    /// </summary>
    public VideoProdutoOutput VideoProduto { get; set; }
}
