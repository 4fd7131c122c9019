/*
 * Queries the delivery status of one message and returns only the nested message data on success.
 * Execute builds the request from the session's stored bearer token, sends a GET, and then, if the
 * client left Data empty but kept the raw body, re-parses that body before checking the result. If
 * the nested data is missing, it returns error E000C.
 */
using System.Net.Http.Headers;
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

/// <summary>
/// Consulta o status de envio de uma mensagem MuWhatsapp (GET /message-by-id/{id}).
/// </summary>
public class ConsultarStatusMensagem
{
    public ResultadoOperacao<StatusMensagemData> Execute(string sessao, string messageId)
    {
        // A null id becomes an empty segment. Escaping keeps characters such as '/' or '@' inside
        // a single path segment instead of splitting the route.
        var encodedId = Uri.EscapeDataString(messageId ?? string.Empty);
        var url = $"{ConstantesMuWhatsapp.GetUrlApiMuWhatsapp()}/api/{sessao}/message-by-id/{encodedId}";
        var uri = new Uri(url);
        var token = TokenStorageWhatsapp.LoadToken(sessao);
        var authHeader = new AuthenticationHeaderValue("Bearer", token);

        var client = new JsonHttpClient();
        var resposta = client.Get<StatusMensagemOutput>(uri, "application/json", authHeader);

        // This must run before the check below, so that a body the client could not bind still
        // counts as a valid result.
        FazerFallbackManualSeNecessario(resposta);

        // Success needs both the transport flag and the doubly nested response.data object. An
        // HTTP 200 without that object falls through to the failure branch.
        if (resposta.Success && resposta.Data?.response?.data != null)
        {
            return ResultadoOperacao<StatusMensagemData>.Sucesso(resposta.Data.response.data);
        }

        // The message text tells the two failures apart: a successful call with no data, or a
        // transport or HTTP error with its message or raw body.
        return ResultadoOperacao<StatusMensagemData>.Falha(new ErroSistema
        {
            CodigoErro = "E000C",
            Mensagem = resposta.Success
                ? "Status da mensagem não encontrado na resposta."
                : "Erro ao consultar status da mensagem. " + (resposta.Message ?? resposta.ReturnJson),
        });
    }

    private void FazerFallbackManualSeNecessario(RestReturn<StatusMensagemOutput> resposta)
    {
        // This only runs when nothing was bound and there is a raw body. Matching is
        // case-insensitive, so keys like "Response" still bind.
        if (resposta.Data == null && !string.IsNullOrWhiteSpace(resposta.ReturnJson))
        {
            try
            {
                resposta.Data = System.Text.Json.JsonSerializer.Deserialize<StatusMensagemOutput>(
                    resposta.ReturnJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }
                );
            }
            catch (Exception ex)
            {
                // The parse error is only logged. Data stays null, so Execute reports a failure.
                Console.WriteLine("Erro ao parsear retorno JSON do status da mensagem: " + ex.Message);
            }
        }
    }
}
