/*
 * Lists the server's session names with a GET to a route built from secreteKey alone, with no
 * bearer token, and returns them as a list of strings.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Collections.Generic;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ListarSessoes
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<List<string>> Executar(string secreteKey) => _(secreteKey);

    public ResultadoOperacao<List<string>> _(string secreteKey)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + secreteKey + "/show-all-sessions";
        var uri = new Uri(url);

        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.Get<MostrarSessoesOutput>(uri, "application/json");

        if (response.Success)
        {
            // A successful call with no body or no response field yields an empty list rather than
            // a failure. Callers therefore see "no sessions" in both cases.
            return ResultadoOperacao<List<string>>.Sucesso(response.Data?.response ?? new List<string>());
        }

        return ResultadoOperacao<List<string>>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"Erro ao buscar sessões disponíveis. {response.Message ?? response.ReturnJson}"
            });
    }
}
