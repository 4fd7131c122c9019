namespace Enterprise.Web.Seguranca;

/// <summary>
/// Constantes com os nomes de header HTTP esperados para autenticação e assinatura em
/// chamadas de API. O prefixo "X-Api-*" é o canônico e o prefixo "X-Company-*" é mantido
/// apenas como alias de retrocompatibilidade (legado) para chamadas que ainda não foram
/// migradas para o nome novo.
/// </summary>
public static class ApiAssinaturaHeaders
{
    /// <summary>
    /// Each canonical name pairs with a Legacy constant below; renaming one without the other
    /// leaves the pair mismatched.
    /// </summary>
    public const string KeyId = "X-Api-KeyId";
    public const string Timestamp = "X-Api-Timestamp";
    public const string Nonce = "X-Api-Nonce";
    public const string Signature = "X-Api-Signature";

    // Retrocompatibilidade — mesmos valores do prefixo "X-Company-*" legado
    public const string LegacyKeyId = "X-Company-KeyId";
    public const string LegacyTimestamp = "X-Company-Timestamp";
    public const string LegacyNonce = "X-Company-Nonce";
    public const string LegacySignature = "X-Company-Signature";
}
