namespace Enterprise.Utils;

/// <summary>
/// Constantes comuns do projeto.
/// </summary>
public static class UtilsProjeto
{
    /// <summary>
    /// Prefixo do histórico do pedido gravado para a observação da separação
    /// (ver SalvarObservacaoSeparacaoConferencia: "[Separação] " + observação).
    /// </summary>
    public const string SeparacaoPrefixo = "[Separação]";

    /// <summary>
    /// Prefixo do histórico do pedido gravado para a observação da conferência
    /// (ver SalvarObservacaoSeparacaoConferencia: "[Conferência] " + observação).
    /// </summary>
    public const string ConferenciaPrefixo = "[Conferência]";
}
