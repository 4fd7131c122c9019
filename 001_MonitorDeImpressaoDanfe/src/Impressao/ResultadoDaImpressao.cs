namespace DradeLia.Wpf.Impressao;

/// <summary>
/// O que interessa a quem chama: deu certo ou não, e se foi a impressora que sumiu.
/// </summary>
public sealed record ResultadoDaImpressao(
    bool Sucesso,
    string Mensagem,
    bool ImpressoraIndisponivel = false,
    string? ImpressoraConfigurada = null,
    string? ImpressoraPadraoUsada = null
)
{
    /// <summary>
    /// Success with an empty message. No printer fields are set, so UsouImpressoraPadrao is false.
    /// </summary>
    public static ResultadoDaImpressao Ok() => new(true, "");

    /// <summary>
    /// Saiu na impressora padrão da estação, no lugar da configurada.
    /// </summary>
    public static ResultadoDaImpressao OkNaImpressoraPadrao(string configurada, string padrao) =>
        new(true, "", false, configurada, padrao);

    /// <summary>A impressão saiu na impressora padrão, e não na configurada.</summary>
    public bool UsouImpressoraPadrao => ImpressoraPadraoUsada is not null;

    public static ResultadoDaImpressao Falha(string mensagem) => new(false, mensagem);

    /// <summary>
    /// A non-blank detalhe replaces the standard text. When it is null or blank, the standard text
    /// is used.
    /// </summary>
    public static ResultadoDaImpressao ImpressoraNaoEncontrada(string impressora, string? detalhe = null) =>
        new(false, string.IsNullOrWhiteSpace(detalhe)
            ? $"Impressora '{impressora}' não encontrada nesta estação."
            : detalhe,
            ImpressoraIndisponivel: true);
}
