namespace Enterprise.Web.Seguranca;

/// <summary>
/// Base64 "URL safe" sem preenchimento (RFC 4648 §5): '+' vira '-', '/' vira '_' e os '=' finais são retirados.
/// Usado no hash do corpo e na assinatura HMAC das chamadas ETL.
/// </summary>
public static class B64Url
{
    public static string Encode(byte[] bytes)
    {
        return Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }
}
