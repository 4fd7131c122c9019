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

    public static byte[] Decode(string texto)
    {
        var base64 = texto.Replace('-', '+').Replace('_', '/');
        switch (base64.Length % 4)
        {
            case 2: base64 += "=="; break;
            case 3: base64 += "="; break;
        }

        return Convert.FromBase64String(base64);
    }
}
