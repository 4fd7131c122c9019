/*
 * Fetches host-device details for a session with an authenticated GET and returns the nested
 * response object, not the outer wrapper. A failed call and a reply without that object produce
 * different error messages.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System.Net.Http.Headers;
using System;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ObterInformacoesDoDispositivo
{
    public ResultadoOperacao<HostDeviceInfo> _(string sessao)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/host-device";
        var uri = new Uri(url);
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();
        var response = jsonResponse.Get<HostDeviceOutput>(uri, "application/json", auth);

        // Data and its nested response must both be non-null. A successful call missing either one
        // gets the "device not found" message instead of the transport error text.
        if (response.Success && response.Data?.response != null)
        {
            return ResultadoOperacao<HostDeviceInfo>.Sucesso(response.Data.response);
        }

        return ResultadoOperacao<HostDeviceInfo>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = response.Success ? "Dispositivo não encontrado na resposta." : $"Erro ao obter informações do dispositivo. {response.Message ?? response.ReturnJson}"
            });
    }
}
