/*
 * Clears a session's data on the server by POSTing to a route with the session and secreteKey in
 * the path, without a bearer token. Only when that succeeds is the locally stored token for the
 * session deleted.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class LimparDadosSessao
{
    public ResultadoOperacao<bool> _(string sessao, string secreteKey)
    {
        var baseUrl = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp();
        var url = $"{baseUrl}/api/{sessao}/{secreteKey}/clear-session-data";
        var uri = new Uri(url);
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.PostAsync<object, object>(
            uri,
            new { },
            "application/json"
        );

        // The reply body is typed as object and ignored; only Success decides. On failure the
        // local token is left untouched.
        if (response.Success)
        {
            TokenStorageWhatsapp.DeleteToken(sessao);
            return ResultadoOperacao<bool>.Sucesso(true);
        }

        return ResultadoOperacao<bool>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"Erro ao limpar dados da sessão. {response.Message ?? response.ReturnJson}"
            });
    }
}
