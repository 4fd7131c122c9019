using System.Security.Cryptography;
using System.Text;

namespace Enterprise.Web.Seguranca;

/// <summary>
/// Assinatura HMAC-SHA256 das chamadas ETL (headers X-Api-*). O middleware EtlAssinaturaMiddleware recalcula
/// a assinatura com <see cref="CalcularAssinatura"/>; um cliente monta os headers com <see cref="Criar"/>.
/// Texto assinado: método, path, query, hash SHA-256 do corpo (base64url), timestamp, nonce e KeyId, um por linha.
/// </summary>
public static class EtlAssinaturaHeadersFactory
{
    public static string MontarTextoCanonico(
        string metodo,
        string path,
        string query,
        string bodyHashBase64Url,
        string timestamp,
        string nonce,
        string keyId)
    {
        return string.Join("\n",
            (metodo ?? string.Empty).ToUpperInvariant(),
            path ?? string.Empty,
            query ?? string.Empty,
            bodyHashBase64Url ?? string.Empty,
            timestamp ?? string.Empty,
            nonce ?? string.Empty,
            keyId ?? string.Empty);
    }

    public static string CalcularAssinatura(
        string segredo,
        string metodo,
        string path,
        string query,
        string bodyHashBase64Url,
        string timestamp,
        string nonce,
        string keyId)
    {
        var textoCanonico = MontarTextoCanonico(metodo, path, query, bodyHashBase64Url, timestamp, nonce, keyId);

        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(segredo));
        return B64Url.Encode(hmac.ComputeHash(Encoding.UTF8.GetBytes(textoCanonico)));
    }

    /// <summary>
    /// Monta os headers X-Api-* de uma chamada ETL assinada.
    /// </summary>
    /// <param name="query">Query string como vai na URL, com o '?' inicial (ou vazia).</param>
    public static Dictionary<string, string> Criar(
        string keyId,
        string segredo,
        string metodo,
        string path,
        string query,
        byte[]? corpo,
        DateTimeOffset? momento = null,
        string? nonce = null)
    {
        var timestamp = (momento ?? DateTimeOffset.UtcNow).ToUnixTimeSeconds().ToString();
        nonce ??= Guid.NewGuid().ToString("N");
        var bodyHashBase64Url = B64Url.Encode(SHA256.HashData(corpo ?? Array.Empty<byte>()));

        return new Dictionary<string, string>
        {
            { ApiAssinaturaHeaders.KeyId, keyId },
            { ApiAssinaturaHeaders.Timestamp, timestamp },
            { ApiAssinaturaHeaders.Nonce, nonce },
            { ApiAssinaturaHeaders.Signature, CalcularAssinatura(segredo, metodo, path, query, bodyHashBase64Url, timestamp, nonce, keyId) }
        };
    }
}
