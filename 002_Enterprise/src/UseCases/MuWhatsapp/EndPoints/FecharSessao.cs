/*
 * Closes a remote session by POSTing an empty JSON body to the session's close-session route,
 * authenticated with the bearer token stored for that session, and wraps the outcome in a
 * ResultadoOperacao. Without a timeout, the request goes through JsonHttpClient. The raw reply is
 * logged, and if the typed result comes back null, the body is parsed again case-insensitively.
 * With a timeout, the request is sent on a fresh HttpClient limited to that many seconds. Both
 * paths succeed only when a FecharSessaoOutput can be built, and every failure uses code E000C.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class FecharSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<FecharSessaoOutput> Executar(string sessao, int? timeoutSegundos = null) => _(sessao, timeoutSegundos);

    public ResultadoOperacao<FecharSessaoOutput> _(string sessao, int? timeoutSegundos = null)
    {
        var uri = new Uri($"{ConstantesMuWhatsapp.GetUrlApiMuWhatsapp()}/api/{sessao}/close-session");
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", stringToken);
        Enterprise.REST.Comum.RestReturn<FecharSessaoOutput> response;
        // When a timeout is given, JsonHttpClient is not used at all, so the raw-JSON log line and
        // the fallback parse below never run for that path.
        if (timeoutSegundos.HasValue)
        {
            return _ComTimeout(uri, auth, sessao, timeoutSegundos.Value);
        }

        response = jsonResponse.PostAsync<object, FecharSessaoOutput>(
            uri,
            new { },
            "application/json",
            auth
        );

        // Log for debugging
        Console.WriteLine($"Fechando sessão: {sessao} - Resultado JSON bruto: {response.ReturnJson}");
        
        // If parsing failed, try a manual case-insensitive parse
        if (response.Data == null && !string.IsNullOrWhiteSpace(response.ReturnJson))
        {
            // The fallback runs only when the typed parse gave null but a body exists. A parse
            // exception is only logged, so execution falls through to the failure result.
            try
            {
                response.Data = System.Text.Json.JsonSerializer.Deserialize<FecharSessaoOutput>(response.ReturnJson, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                Console.WriteLine("Parse manual bem-sucedido");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro ao fazer parse manual do JSON: {ex.Message}");
            }
        }

        // Success depends only on having a parsed body, not on response.Success or the HTTP
        // status. An error reply that still deserializes, for example status false with an error
        // object, is returned as Sucesso.
        if (response.Data != null)
        {
            return ResultadoOperacao<FecharSessaoOutput>.Sucesso(response.Data);
        }

        // The message prefers response.Message and falls back to the raw JSON when Message is
        // null.
        return ResultadoOperacao<FecharSessaoOutput>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"Erro ao fechar sessão MuWhatsapp. {response.Message ?? response.ReturnJson}"
            });
    }

    /// <summary>
    /// Sends the request synchronously on an HttpClient that is disposed when the method returns.
    /// An elapsed timeout surfaces as an exception and lands in the catch. The HTTP status is never
    /// checked, only whether the body deserializes.
    /// </summary>
    private ResultadoOperacao<FecharSessaoOutput> _ComTimeout(Uri uri, AuthenticationHeaderValue auth, string sessao, int timeoutSegundos)
    {
        try
        {
            using var http = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(timeoutSegundos)
            };

            http.DefaultRequestHeaders.Authorization = auth;
            var content = new StringContent("{}", Encoding.UTF8, "application/json");
            var result = http.PostAsync(uri, content).GetAwaiter().GetResult();
            var responseJson = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // An empty or non-JSON body makes Deserialize throw, which the catch reports. A
            // literal null body yields null and reaches the invalid-response failure below.
            var response = System.Text.Json.JsonSerializer.Deserialize<FecharSessaoOutput>(responseJson, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (response != null)
            {
                return ResultadoOperacao<FecharSessaoOutput>.Sucesso(response);
            }

            return ResultadoOperacao<FecharSessaoOutput>.Falha(
                new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = $"Resposta invalida ao fechar sessao [{sessao}]. {responseJson}"
                });
        }
        catch (Exception ex)
        {
            return ResultadoOperacao<FecharSessaoOutput>.Falha(
                new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = $"Falha ou tempo esgotado ao fechar sessao [{sessao}] em {timeoutSegundos}s: {ex.Message}"
                });
        }
    }

    /// <summary>
    /// Property names are lowercase to line up with the reply's keys; the manual parses here also
    /// ignore case.
    /// </summary>
    public record FecharSessaoOutput
    {
        public bool status { get; set; }
        public string message { get; set; }
        public ErrorInfo error { get; set; }
    }

    public record ErrorInfo
    {
        public string level { get; set; }
    }
}
