using System.Net.Http.Headers;
using System.Text.Json;
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ConsultarNumeroTelefone
{
    /// <summary>
    /// Returns Sucesso even when the API reports status "error" for the number. Falha is returned
    /// only when no usable body arrives or the HTTP call fails.
    /// </summary>
    public ResultadoOperacao<StatusNumeroInfo> Execute(string sessao, string telefone)
    {
        var url = $"{ConstantesMuWhatsapp.GetUrlApiMuWhatsapp()}/api/{sessao}/check-number-status/{telefone}";
        var uri = new Uri(url);
        // Recupera o token salvo para a sessão
        var token = TokenStorageWhatsapp.LoadToken(sessao);
        var authHeader = new AuthenticationHeaderValue("Bearer", token);

        var client = new JsonHttpClient();

        RestReturn<StatusNumeroOutput> response =
            client.Get<StatusNumeroOutput>(uri, "application/json", authHeader);

        // ✅ Primeiro caso: response bem-sucedida e com dados válidos
        if (response.Success && response.Data?.response != null)
        {
            return ResultadoOperacao<StatusNumeroInfo>.Sucesso(response.Data.response);
        }

        // ✅ Segundo caso: "response" presente, mas com erro interno (ex: falha ao checar número)
        if (response.Data?.response?.status == "error")
        {
            // Reached only when the first check fails, meaning Success is false, but a body with
            // status "error" still counts as a valid answer.
            return ResultadoOperacao<StatusNumeroInfo>.Sucesso(response.Data.response);
        }

        // ⚠️ Fallback manual de deserialização se Data estiver null e JSON for válido
        if (response.Data == null && !string.IsNullOrWhiteSpace(response.ReturnJson))
        {
            try
            {
                // Parsing is case-insensitive. On a parse error it only logs and Data stays null,
                // so the flow ends in Falha.
                response.Data = System.Text.Json.JsonSerializer.Deserialize<StatusNumeroOutput>(
                    response.ReturnJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }
                );
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao fazer parse manual do JSON: " + ex.Message);
            }
        }

        // ✅ Se chegou aqui, é um retorno válido (mesmo que numberExists seja false)
        if (response.Success && response.Data != null)
        {
            // If the inner response is null, the flags default to false. Status then falls back to
            // the outer status, then to "Desconhecido".
            return ResultadoOperacao<StatusNumeroInfo>.Sucesso(new StatusNumeroInfo
            {
                isBusiness = response.Data.response?.isBusiness ?? false,
                canReceiveMessage = response.Data.response?.canReceiveMessage ?? false,
                numberExists = response.Data.response?.numberExists ?? false,
                status = response.Data.response?.status 
                         ?? response.Data?.status 
                         ?? "Desconhecido"
            });
        }

        // ❌ Falha real (ex: erro HTTP, deserialização quebrada)
        return ResultadoOperacao<StatusNumeroInfo>.Falha(new ErroSistema
        {
            CodigoErro = "E000C",
            Mensagem = response.Success 
                ? "Número inválido ou não retornado na resposta." 
                : "Erro ao verificar status do número. " + (response.Message ?? response.ReturnJson)
        });
    }
}
