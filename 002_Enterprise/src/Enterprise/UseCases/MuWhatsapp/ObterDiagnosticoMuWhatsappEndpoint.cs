/*
 * Fetches a diagnostics payload from the MuWhatsapp API with a blocking HTTP GET and returns every
 * outcome as a ResultadoOperacao rather than throwing. A successful response carries the
 * deserialized payload, and each failure carries a code derived from the HTTP status or the
 * exception type.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ObterDiagnosticoMuWhatsappEndpoint
    {
        public ResultadoOperacao<DiagnosticoMuWhatsappRaw> Executar(int timeoutSegundos = 5)
        {
            try
            {
                using var httpClient = new HttpClient();
                // The timeout applies only to this client; when it elapses the request raises
                // TaskCanceledException, which is reported as TIMEOUT.
                httpClient.Timeout = TimeSpan.FromSeconds(timeoutSegundos);
                var endpoint = new Uri(ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/galraRoMuWhatsapp/diagnostics");
                var response = httpClient.GetAsync(endpoint).GetAwaiter().GetResult();
                var conteudo = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    return ResultadoOperacao<DiagnosticoMuWhatsappRaw>.Falha(new ErroSistema
                    {
                        CodigoErro = ((int)response.StatusCode).ToString(),
                        Mensagem = response.StatusCode == System.Net.HttpStatusCode.NotFound ? "ROTA_DIAGNOSTICO_INDISPONIVEL" : $"HTTP_{(int)response.StatusCode}"
                    });
                }

                var payload = JsonSerializer.Deserialize<DiagnosticoMuWhatsappRaw>(conteudo, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // A body that deserializes to null, such as the literal null, yields an empty
                // payload instead of a null one.
                return ResultadoOperacao<DiagnosticoMuWhatsappRaw>.Sucesso(payload ?? new DiagnosticoMuWhatsappRaw());
            }
            catch (TaskCanceledException)
            {
                return ResultadoOperacao<DiagnosticoMuWhatsappRaw>.Falha(new ErroSistema { CodigoErro = "TIMEOUT", Mensagem = "TIMEOUT" });
            }
            catch (HttpRequestException)
            {
                // Every HttpRequestException maps to this code, not only refused connections.
                return ResultadoOperacao<DiagnosticoMuWhatsappRaw>.Falha(new ErroSistema { CodigoErro = "CONEXAO_RECUSADA", Mensagem = "CONEXAO_RECUSADA" });
            }
            catch
            {
                // Any other exception, including malformed JSON, becomes ERRO_HTTP.
                return ResultadoOperacao<DiagnosticoMuWhatsappRaw>.Falha(new ErroSistema { CodigoErro = "ERRO_HTTP", Mensagem = "ERRO_HTTP" });
            }
        }
    }
}
