/*
 * Logs a session out by POSTing an empty JSON body to its logout-session route with the stored
 * bearer token. Unlike LimparDadosSessao, this does not delete the local token.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Net.Http.Headers;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class SairSessao
{
    public ResultadoOperacao<bool> _(string sessao)
    {
        var uri = new Uri(ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/logout-session");
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        var response = jsonResponse.PostAsync<object, object>(
            uri,
            new { },
            "application/json",
            auth
        );

        // Only an exact 200 counts as success; any other 2xx, such as 204, is treated as a
        // failure. Neither response.Success nor the body is consulted.
        if (response.StatusCode == 200)
        {
            return ResultadoOperacao<bool>.Sucesso(true);
        }

        return ResultadoOperacao<bool>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"Erro ao encerrar sessão MuWhatsapp. {response.Message ?? response.ReturnJson}"
            });
    }
}
