/*
 * Checks whether a session is connected with an authenticated GET, mapping the reply's status flag
 * to a bool result.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Net.Http.Headers;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class VerificarConexaoSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<bool> Executar(string sessao) => _(sessao);

    public ResultadoOperacao<bool> _(string sessao)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/check-connection-session";
        var uri = new Uri(url);
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.Get<StatusSessaoOutput>(uri, "application/json", auth);

        // Only a failed call becomes Falha. Once the call succeeds, the result is always Sucesso.
        if (!response.Success)
        {
            return ResultadoOperacao<bool>.Falha(
                new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = $"Erro ao verificar conexão da sessão. {response.Message ?? response.ReturnJson}"
                });
        }

        // A successful call with no body, or a body without status, yields Sucesso(false), which
        // is reported exactly like "not connected".
        return ResultadoOperacao<bool>.Sucesso(response.Data?.status ?? false);
    }
}
