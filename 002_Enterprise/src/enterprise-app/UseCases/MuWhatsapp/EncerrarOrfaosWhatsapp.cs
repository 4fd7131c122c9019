/*
 * Asks the MuWhatsapp service to close orphan processes with one blocking POST and reports how
 * many were closed and how much memory was freed. Every failure path returns Sucesso with zero
 * counts and a code in erro, so callers must read erro rather than the operation status.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.MuWhatsapp;

public class EncerrarOrfaosWhatsapp
{
    /// <summary>
    /// Encerra processos órfãos do MuWhatsapp.
    /// Chama o endpoint POST /api/galraRoMuWhatsapp/close-orphans no MuWhatsapp.
    /// </summary>
    public ResultadoOperacao<EncerrarOrfaosWhatsappOutput> Executar()
    {
        try
        {
            using var client = new HttpClient();
            // On expiry, HttpClient throws TaskCanceledException, which maps to TIMEOUT below.
            client.Timeout = TimeSpan.FromSeconds(60);

            var url = new Uri(ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/galraRoMuWhatsapp/close-orphans");
            // Sends an empty JSON object as the body and blocks on the async call, so the calling
            // thread waits up to the 60 second timeout.
            var response = client.PostAsync(url, new StringContent("{}", System.Text.Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // A non-2xx reply is not an exception, so it is turned into ERRO_HTTP here; the
            // response body is ignored.
            if (!response.IsSuccessStatusCode)
            {
                return ResultadoOperacao<EncerrarOrfaosWhatsappOutput>.Sucesso(new EncerrarOrfaosWhatsappOutput
                {
                    encerrados = 0,
                    memoriaLiberadaBytes = 0,
                    erro = "ERRO_HTTP"
                });
            }

            // Case-insensitive matching lets camelCase or PascalCase keys fill the properties; a
            // body of literal null yields a default output with zero counts and no erro.
            var resultado = System.Text.Json.JsonSerializer.Deserialize<EncerrarOrfaosWhatsappOutput>(
                responseContent,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }) 
                ?? new EncerrarOrfaosWhatsappOutput();

            return ResultadoOperacao<EncerrarOrfaosWhatsappOutput>.Sucesso(resultado);
        }
        catch (TaskCanceledException)
        {
            // Reached when the 60 second timeout fires.
            return ResultadoOperacao<EncerrarOrfaosWhatsappOutput>.Sucesso(new EncerrarOrfaosWhatsappOutput
            {
                encerrados = 0,
                memoriaLiberadaBytes = 0,
                erro = "TIMEOUT"
            });
        }
        catch (System.Net.Http.HttpRequestException)
        {
            // Typically raised when the service cannot be reached, hence the refused-connection
            // code.
            return ResultadoOperacao<EncerrarOrfaosWhatsappOutput>.Sucesso(new EncerrarOrfaosWhatsappOutput
            {
                encerrados = 0,
                memoriaLiberadaBytes = 0,
                erro = "CONEXAO_RECUSADA"
            });
        }
        catch
        {
            // Catches everything else, including malformed JSON from the success path, and reports
            // it as ERRO_HTTP.
            return ResultadoOperacao<EncerrarOrfaosWhatsappOutput>.Sucesso(new EncerrarOrfaosWhatsappOutput
            {
                encerrados = 0,
                memoriaLiberadaBytes = 0,
                erro = "ERRO_HTTP"
            });
        }
    }
}

/// <summary>
/// Default values mean zero closed, zero bytes freed and no error.
/// </summary>
public class EncerrarOrfaosWhatsappOutput
{
    public int encerrados { get; set; }
    public long memoriaLiberadaBytes { get; set; }
    public string erro { get; set; }
}
