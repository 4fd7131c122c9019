/*
 * Reads the phone number tied to a session with an authenticated GET and returns it as digits
 * only.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Net.Http.Headers;
using System;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ObterNumeroTelefoneDaSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<string> Executar(string sessao) => _(sessao);

    public ResultadoOperacao<string> _(string sessao)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/get-phone-number";
        var uri = new Uri(url);
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.Get<NumeroTelefoneOutput>(uri, "application/json", auth);

        // A null or blank response field fails with the "not found" message when the call itself
        // succeeded.
        if (response.Success && !string.IsNullOrWhiteSpace(response.Data?.response))
        {
            // Remove caracteres não numéricos
            var telefone = Regex.Replace(response.Data.response, @"\D", "");
            // Regex \D strips every non-digit, so "+1 (555) 010-0000" becomes "15550100000". A
            // value made only of non-digits passes the blank check above and is returned as an
            // empty string inside Sucesso.
            return ResultadoOperacao<string>.Sucesso(telefone);
        }

        return ResultadoOperacao<string>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = response.Success ? "Número de telefone não encontrado na resposta." : $"Erro ao obter número de telefone da sessão. {response.Message ?? response.ReturnJson}"
            });
    }
}
