/*
 * Requests a screenshot of one WhatsApp session from the MuWhatsapp API and wraps the outcome in a
 * ResultadoOperacao. A call that succeeds with a non-blank body returns that string. A failed
 * call, or a successful one with an empty body, becomes a failure with code E000C and its own
 * message.
 */
using System.Net.Http.Headers;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class CapturarScreenshot
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<string> Executar(string sessao) => _(sessao);

    public ResultadoOperacao<string> _(string sessao)
    {
        // The session is part of the route, so the bearer token loaded next must be the one stored
        // for that same session.
        var url = new Uri(ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + $"/api/{sessao}/take-screenshot");
        var authToken = TokenStorageWhatsapp.LoadToken(sessao);
        var token = new AuthenticationHeaderValue("Bearer", authToken);
        var response = new Enterprise.REST.Comum.JsonHttpClient().Get<string>(url, "application/json", token);

        if (response.Success && !string.IsNullOrWhiteSpace(response.Data))
        {
            return ResultadoOperacao<string>.Sucesso(response.Data);
        }

        var mensagem = response.Success
            ? "A resposta do screenshot está vazia."
            : $"Erro ao capturar screenshot da sessão. {response.Message ?? response.ReturnJson}";

        return ResultadoOperacao<string>.Falha(new ErroSistema
        {
            CodigoErro = "E000C",
            Mensagem = mensagem
        });
    }
}
