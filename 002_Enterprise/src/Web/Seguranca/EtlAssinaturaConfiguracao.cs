using System.Text.Json;

namespace Enterprise.Web.Seguranca;

/// <summary>
/// Chaves das empresas autorizadas a assinar chamadas ETL (KeyId -> segredo HMAC).
/// Lidas da variável de ambiente ETL_COMPANY_KEYS, num destes formatos:
/// JSON <c>{"empresa-a":"segredo-a","empresa-b":"segredo-b"}</c> ou lista <c>empresa-a=segredo-a;empresa-b=segredo-b</c>.
/// Sem a variável, só vale a chave interna do middleware.
/// </summary>
public static class EtlAssinaturaConfiguracao
{
    public const string NOME_VARIAVEL_CHAVES = "ETL_COMPANY_KEYS";

    public static IReadOnlyDictionary<string, string>? ETL_COMPANY_KEYS =>
        _LerChaves(Environment.GetEnvironmentVariable(NOME_VARIAVEL_CHAVES));

    public static IReadOnlyDictionary<string, string>? _LerChaves(string? valor)
    {
        if (string.IsNullOrWhiteSpace(valor)) return null;

        var texto = valor.Trim();
        if (texto.StartsWith("{"))
        {
            var chavesJson = JsonSerializer.Deserialize<Dictionary<string, string>>(texto);
            return chavesJson == null ? null : new Dictionary<string, string>(chavesJson, StringComparer.Ordinal);
        }

        var chaves = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var par in texto.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separador = par.IndexOf('=');
            if (separador <= 0) continue;

            var keyId = par.Substring(0, separador).Trim();
            var segredo = par.Substring(separador + 1).Trim();
            if (keyId.Length > 0 && segredo.Length > 0)
            {
                chaves[keyId] = segredo;
            }
        }

        return chaves;
    }
}
