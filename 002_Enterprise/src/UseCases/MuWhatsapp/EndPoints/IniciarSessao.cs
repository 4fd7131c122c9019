/*
 * Starts a session by POSTing an IniciarSessaoInput to the session's start-session route with the
 * stored bearer token and returns the parsed InicioSessaoOutput. Executar and _ default waitQrCode
 * to true, while the input record itself defaults it to false.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;
using System.Net.Http.Headers;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class IniciarSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<InicioSessaoOutput> Executar(string sessao, bool waitQrCode = true) => _(sessao, waitQrCode);

    public ResultadoOperacao<InicioSessaoOutput> _(string sessao, bool waitQrCode = true)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/start-session";
        
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new JsonHttpClient();
        // Only waitQrCode is set from the argument; webhook keeps its empty-string default.
        var input = new IniciarSessaoInput { waitQrCode = waitQrCode };
        
        var response = jsonResponse.PostAsync<IniciarSessaoInput, InicioSessaoOutput>(
            new Uri(url), 
            input, 
            "application/json", 
            auth,
            5
        );

        // Both a successful call and a non-null body are required. A successful call with an empty
        // body is reported as a failure with the generic message.
        if (response.Success && response.Data != null)
        {
            return ResultadoOperacao<InicioSessaoOutput>.Sucesso(response.Data);
        }

        return ResultadoOperacao<InicioSessaoOutput>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"Erro ao iniciar sessão MuWhatsapp. {response.Message ?? response.ReturnJson}"
            });
    }
}

public record IniciarSessaoInput
{
    public bool waitQrCode { get; set; } = false;
    public string webhook { get; set; } = string.Empty;
}
