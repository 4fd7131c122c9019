/*
 * Fetches the detailed status of a session with an authenticated GET and returns the parsed
 * StatusSessaoDetalhadoOutput unchanged.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Net.Http.Headers;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ObterStatusDaSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<StatusSessaoDetalhadoOutput> Executar(string sessao) => _(sessao);

    public ResultadoOperacao<StatusSessaoDetalhadoOutput> _(string sessao)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/status-session";
        var uri = new Uri(url);
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.Get<StatusSessaoDetalhadoOutput>(uri, "application/json", auth);

        // A failed call reports the server message or the raw JSON. A successful call whose body
        // parsed to null gets the "empty reply" message instead.
        if (response.Success && response.Data != null)
        {
            return ResultadoOperacao<StatusSessaoDetalhadoOutput>.Sucesso(response.Data);
        }

        return ResultadoOperacao<StatusSessaoDetalhadoOutput>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = response.Success ? "Resposta vazia ao obter status da sessão." : $"Erro ao obter status da sessão. {response.Message ?? response.ReturnJson}"
            });
    }
}
