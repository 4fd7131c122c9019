/*
 * Requests a new token for a session by POSTing an empty JSON body to a route that carries both
 * the session name and secreteKey in its path, with no authorization header. The token is returned
 * to the caller and is not saved through TokenStorageWhatsapp here.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class GerarToken
{
    public ResultadoOperacao<string> _(string sessao, string secreteKey)
    {
        var baseUrl = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp();
        var url = $"{baseUrl}/api/{sessao}/{secreteKey}/generate-token";
        var uri = new Uri(url);
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.PostAsync<object, GerarTokenOutput>(
            uri,
            new { },
            "application/json"
        );

        // A successful call whose reply has a null or blank token still fails, but with its own
        // message, so it can be told apart from a failed call.
        if (response.Success && !string.IsNullOrWhiteSpace(response.Data?.token))
        {
            return ResultadoOperacao<string>.Sucesso(response.Data.token);
        }

        return ResultadoOperacao<string>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = response.Success ? "Token não encontrado na resposta da API." : $"Erro ao gerar token da sessão. {response.Message ?? response.ReturnJson}"
            });
    }
}
