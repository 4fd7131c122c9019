/*
 * Requires a signature on requests under /api/etl, except OPTIONS and four GET contract routes.
 * _ValidarAssinatura reads the key id, timestamp, nonce and signature headers and looks up the
 * key's secret. It rejects timestamps more than 300 seconds from now and nonces already seen, then
 * hashes the buffered body and compares the signature from EtlAssinaturaHeadersFactory with the
 * one sent. Any failure ends the request with a JSON message. Seen nonces live in a static
 * in-memory dictionary shared by all requests in the process.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Enterprise.Utils;
using Enterprise.Web.Seguranca;

namespace Enterprise.Web.Middleware;

public class EtlAssinaturaMiddleware
{
    /// <summary>
    /// Maps "keyId:nonce" to the instant the entry stops blocking reuse; being static, it is per
    /// process and is lost on restart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTimeOffset> NoncesUtilizados = new();

    private readonly RequestDelegate _next;

    public EtlAssinaturaMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        // _AssinaturaHabilitada comes last and returns true, so only the first three tests can let
        // a request skip validation.
        if (HttpMethods.IsOptions(context.Request.Method) ||
            !_EhRotaEtl(context) ||
            _EhRotaEtlDispensadaDeAssinatura(context) ||
            !_AssinaturaHabilitada())
        {
            await _next(context);
            return;
        }

        var resultado = await _ValidarAssinatura(context);
        if (!resultado.Valido)
        {
            // On failure next is not called, so no controller runs; the body is {"mensagem": ...}
            // with the status from the validation, which is 401 on every failure path.
            context.Response.StatusCode = resultado.CodigoStatus;
            await context.Response.WriteAsJsonAsync(new { mensagem = resultado.Mensagem });
            return;
        }

        await _next(context);
    }

    private static bool _EhRotaEtl(HttpContext context)
    {
        var path = context.Request.Path.Value ?? string.Empty;
        return path.StartsWith("/api/etl", StringComparison.OrdinalIgnoreCase);
    }

    private static bool _EhRotaEtlDispensadaDeAssinatura(HttpContext context)
    {
        if (!HttpMethods.IsGet(context.Request.Method)) return false;

        // A trailing slash is dropped, so "/api/etl/produto/contrato/" is exempt as well; any
        // other method on these paths still needs a signature.
        var path = (context.Request.Path.Value ?? string.Empty).TrimEnd('/');
        return string.Equals(path, "/api/etl/pessoa/contrato", StringComparison.OrdinalIgnoreCase)
            || string.Equals(path, "/api/etl/produto/contrato", StringComparison.OrdinalIgnoreCase)
            || string.Equals(path, "/api/etl/endereco/contrato", StringComparison.OrdinalIgnoreCase)
            || string.Equals(path, "/api/etl/classe-produto/contrato", StringComparison.OrdinalIgnoreCase);
    }

    private static bool _AssinaturaHabilitada() => true;

    private static int _ObterJanelaTimestampEmSegundos() =>
        300;

    private static string? _ObterValorHeader(HttpContext context, string nomeHeader)
    {
        if (!context.Request.Headers.TryGetValue(nomeHeader, out var valores))
        {
            return null;
        }

        return valores.ToString().Trim();
    }

    private static string? _ObterValorHeaderComFallback(HttpContext context, string headerAtual, string headerLegado)
    {
        // The X-Api-* header wins; the X-Company-* one is used only when the first is missing,
        // empty or whitespace.
        var valorAtual = _ObterValorHeader(context, headerAtual);
        if (!string.IsNullOrWhiteSpace(valorAtual)) return valorAtual;

        return _ObterValorHeader(context, headerLegado);
    }

    private static string? _ObterSegredoPorKeyId(string? keyId)
    {
        if (string.IsNullOrWhiteSpace(keyId)) return null;

        // Keys in EtlAssinaturaConfiguracao.ETL_COMPANY_KEYS take precedence; a key id found there
        // with a blank secret falls through to the built-in check below.
        if (EtlAssinaturaConfiguracao.ETL_COMPANY_KEYS != null &&
            EtlAssinaturaConfiguracao.ETL_COMPANY_KEYS.TryGetValue(keyId, out var segredo) &&
            !string.IsNullOrWhiteSpace(segredo))
        {
            return segredo;
        }

        var segredoInterno = "<ETL_INTEGRACAO_SEGREDO>";
        var keyIdInterno = "etl-interno-v1";
        // Only the exact, case-sensitive id "etl-interno-v1" reaches the built-in secret, and only
        // if that secret is not blank.
        if (string.Equals(keyIdInterno, keyId, StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(segredoInterno))
        {
            return segredoInterno;
        }

        return null;
    }

    private static async Task<ValidacaoAssinaturaResultado> _ValidarAssinatura(HttpContext context)
    {
        var keyId = _ObterValorHeaderComFallback(context, "X-Api-KeyId", "X-Company-KeyId");
        var timestampRaw = _ObterValorHeaderComFallback(context, "X-Api-Timestamp", "X-Company-Timestamp");
        var nonce = _ObterValorHeaderComFallback(context, "X-Api-Nonce", "X-Company-Nonce");
        var assinaturaInformada = _ObterValorHeaderComFallback(context, "X-Api-Signature", "X-Company-Signature");

        if (string.IsNullOrWhiteSpace(keyId) ||
            string.IsNullOrWhiteSpace(timestampRaw) ||
            string.IsNullOrWhiteSpace(nonce) ||
            string.IsNullOrWhiteSpace(assinaturaInformada))
        {
            return new ValidacaoAssinaturaResultado(
                false,
                StatusCodes.Status401Unauthorized,
                "Headers de segurança ausentes. Envie X-Api-KeyId, X-Api-Timestamp, X-Api-Nonce e X-Api-Signature.");
        }

        var segredo = _ObterSegredoPorKeyId(keyId);
        if (string.IsNullOrWhiteSpace(segredo))
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "KeyId de integração ETL inválido.");
        }

        // Non-integer text such as "12.5" fails here; integers outside the range DateTimeOffset
        // accepts make FromUnixTimeSeconds throw, which is caught below as the same 401.
        if (!long.TryParse(timestampRaw, out var timestampUnix))
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "Timestamp de integração ETL inválido.");
        }

        DateTimeOffset timestamp;
        try
        {
            timestamp = DateTimeOffset.FromUnixTimeSeconds(timestampUnix);
        }
        catch
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "Timestamp de integração ETL inválido.");
        }

        var agora = DateTimeOffset.UtcNow;
        var janelaTimestampSegundos = _ObterJanelaTimestampEmSegundos();
        var janela = TimeSpan.FromSeconds(janelaTimestampSegundos);
        // Duration makes the gap absolute, so clocks may differ either way: with timestamp 1000
        // and now 1250 the gap is 250 s and passes, while now 1301 or now 699 gives 301 s and
        // fails.
        if ((agora - timestamp).Duration() > janela)
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "Timestamp de integração ETL expirado.");
        }

        // The nonce is stored before the body is read and the signature compared, so a request
        // that later fails the signature check still marks its nonce used until agora plus the
        // window.
        if (!_RegistrarNonceSeInedito(keyId, nonce, agora.Add(janela), agora))
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "Nonce de integração ETL já utilizado.");
        }

        var bodyBytes = await _LerCorpoEmBytes(context.Request);
        // The body hash is SHA-256 of the raw bytes, encoded with B64Url.Encode; an empty body is
        // hashed as zero bytes.
        var bodyHashBase64Url = B64Url.Encode(SHA256.HashData(bodyBytes));
        var metodo = context.Request.Method;
        var path = context.Request.Path.Value ?? string.Empty;
        // QueryString.Value includes the leading "?" when present; with no query an empty string
        // is signed.
        var query = context.Request.QueryString.HasValue ? context.Request.QueryString.Value! : string.Empty;
        var assinaturaEsperada = EtlAssinaturaHeadersFactory.CalcularAssinatura(
            segredo,
            metodo,
            path,
            query,
            bodyHashBase64Url,
            timestampRaw,
            nonce,
            keyId);

        if (!_CompararAssinaturas(assinaturaEsperada, assinaturaInformada))
        {
            return new ValidacaoAssinaturaResultado(false, StatusCodes.Status401Unauthorized, "Assinatura de integração ETL inválida.");
        }

        return new ValidacaoAssinaturaResultado(true, StatusCodes.Status200OK, null);
    }

    private static bool _CompararAssinaturas(string assinaturaEsperada, string assinaturaInformada)
    {
        if (string.IsNullOrWhiteSpace(assinaturaEsperada) || string.IsNullOrWhiteSpace(assinaturaInformada)) return false;

        var bytesEsperados = Encoding.UTF8.GetBytes(assinaturaEsperada);
        var bytesInformados = Encoding.UTF8.GetBytes(assinaturaInformada);
        // FixedTimeEquals returns false for different lengths and otherwise compares every byte,
        // so timing does not reveal where the strings differ.
        return CryptographicOperations.FixedTimeEquals(bytesEsperados, bytesInformados);
    }

    private static async Task<byte[]> _LerCorpoEmBytes(HttpRequest request)
    {
        // EnableBuffering lets the body be read here and again by the controller; the position is
        // rewound before and after copying for that reason.
        request.EnableBuffering();
        request.Body.Position = 0;

        using var streamMemoria = new MemoryStream();
        await request.Body.CopyToAsync(streamMemoria);
        request.Body.Position = 0;

        return streamMemoria.ToArray();
    }

    private static bool _RegistrarNonceSeInedito(string keyId, string nonce, DateTimeOffset expiraEm, DateTimeOffset agora)
    {
        _LimparNoncesExpirados(agora);

        var chave = keyId + ":" + nonce;
        // Cleanup has just removed entries expired at agora, so an entry still found is live and
        // the request is a replay, e.g. the same key id and nonce sent twice within 300 s.
        if (NoncesUtilizados.TryGetValue(chave, out var existente) && existente > agora)
        {
            return false;
        }

        NoncesUtilizados[chave] = expiraEm;
        return true;
    }

    private static void _LimparNoncesExpirados(DateTimeOffset agora)
    {
        // ConcurrentDictionary allows removing while enumerating; this pass walks every stored
        // nonce on each signed request.
        foreach (var entrada in NoncesUtilizados)
        {
            if (entrada.Value <= agora)
            {
                NoncesUtilizados.TryRemove(entrada.Key, out _);
            }
        }
    }

    /// <summary>
    /// Carries the outcome of _ValidarAssinatura: whether to continue, the status to send on
    /// failure, and the message for the JSON body.
    /// </summary>
    private record ValidacaoAssinaturaResultado(bool Valido, int CodigoStatus, string? Mensagem);
}
