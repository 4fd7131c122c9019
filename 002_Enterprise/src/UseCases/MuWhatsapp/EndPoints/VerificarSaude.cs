/*
 * Probes the API's healthz route with a plain GET, without a token or JsonHttpClient, and parses
 * the JSON body case-insensitively into HealthCheckOutput. Three error codes separate the
 * outcomes. E0025 means a success status whose body parsed to null. E0026 means a non-success
 * status, with the body included in the message. E000C means any exception, including network
 * errors, timeouts and unparsable JSON.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class VerificarSaude
{
    /// <summary>
    /// A single static HttpClient is shared by every instance and call for the life of the process.
    /// It keeps HttpClient's default timeout because none is set here.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient();

    public ResultadoOperacao<HealthCheckOutput> _()
    {
        try
        {
            var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/healthz";
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The call blocks the current thread until the reply arrives or the client's timeout
            // throws into the catch below.
            var response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
            var statusCode = (int)response.StatusCode;
            var responseJson = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            if (response.IsSuccessStatusCode)
            {
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // An empty or invalid body throws a JsonException and ends as E000C; only a
                // literal null body reaches the E0025 branch.
                var data = JsonSerializer.Deserialize<HealthCheckOutput>(responseJson, options);

                if (data != null)
                {
                    return ResultadoOperacao<HealthCheckOutput>.Sucesso(data);
                }

                return ResultadoOperacao<HealthCheckOutput>.Falha(
                    new ErroSistema
                    {
                        CodigoErro = "E0025",
                        Mensagem = $"Resposta vazia ao verificar saúde da API. (StatusCode: {statusCode})"
                    });
            }

            return ResultadoOperacao<HealthCheckOutput>.Falha(
                new ErroSistema
                {
                    CodigoErro = "E0026",
                    Mensagem = $"Erro ao verificar saúde da API. (StatusCode: {statusCode}) Conteúdo: {responseJson}"
                });
        }
        catch (Exception ex)
        {
            return ResultadoOperacao<HealthCheckOutput>.Falha(
                new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = ex.Message ?? ""
                });
        }
    }
}
