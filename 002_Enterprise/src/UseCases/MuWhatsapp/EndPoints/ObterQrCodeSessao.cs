/*
 * Downloads a session's QR code as raw bytes with an authenticated GET asking for
 * application/octet-stream. The bytes are returned without further decoding.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using System;
using System.Net.Http.Headers;
using System.Text;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class ObterQrCodeSessao
{
    // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
    public ResultadoOperacao<byte[]> Executar(string sessao) => _(sessao);

    public ResultadoOperacao<byte[]> _(string sessao)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + "/api/" + sessao + "/qrcode-session";
        var uri = new Uri(url);
        var stringToken = TokenStorageWhatsapp.LoadToken(sessao);
        var auth = new AuthenticationHeaderValue("Bearer", stringToken);
        
        var jsonResponse = new Enterprise.REST.Comum.JsonHttpClient();

        byte[] qrBytes = null;
        string lastError = null;

        // Any exception from GetBytes is caught here and only its message is kept, so the method
        // itself never throws on a failed download.
        try
        {
            qrBytes = jsonResponse.GetBytes(uri, "application/octet-stream", auth);
        }
        catch (Exception ex)
        {
            lastError = ex.Message;
        }

        // Both null and zero-length arrays count as no QR code. lastError chooses the message:
        // when it is null, the call returned without throwing but brought no bytes.
        if (qrBytes != null && qrBytes.Length > 0)
        {
            return ResultadoOperacao<byte[]>.Sucesso(qrBytes);
        }

        return ResultadoOperacao<byte[]>.Falha(
            new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = lastError == null ? "QR Code não encontrado na resposta da API." : $"Erro ao obter QR Code da sessão MuWhatsapp. {lastError}"
            });
    }
}
