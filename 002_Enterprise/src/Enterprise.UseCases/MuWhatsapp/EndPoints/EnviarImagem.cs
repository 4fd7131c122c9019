/*
 * Sends a single image to one number through the session's send-image route, authenticating with
 * the bearer token stored for that session. The payload is built from the input as given, with no
 * phone validation or data URI prefix added. Success requires both the success flag and a
 * deserialized response.
 */
using System.Net.Http.Headers;
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class EnviarImagem
{
    public ResultadoOperacao<RespostaEnvioImagemOutput> Execute(string sessao, EnviarImagemWhatsappInput dados)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + $"/api/{sessao}/send-image";
        var uri = new Uri(url);

        var token = TokenStorageWhatsapp.LoadToken(sessao);
        var authHeader = new AuthenticationHeaderValue("Bearer", token);
        
        // The anonymous object is posted as-is. isGroup comes from the input, while the newsletter
        // and LID flags are always false.
        var payload = new
        {
            phone = dados.phone,
            isGroup = dados.isGroup,
            isNewsletter = false,
            isLid = false,
            filename = dados.NomeArquivo,
            caption = dados.Legenda,
            base64 = dados.Base64Imagem
        };
        
        var client = new JsonHttpClient();
        // The trailing arguments differ from the file and text senders, which pass false here.
        var resposta = client.PostAsync<object, RespostaEnvioImagemOutput>(uri, payload, "application/json", authHeader, 1, true);

        if (resposta.Success && resposta.Data != null)
        {
            return ResultadoOperacao<RespostaEnvioImagemOutput>.Sucesso(resposta.Data);
        }

        // Every failure maps to E000C with the client message, or the raw body when there is no
        // message.
        return ResultadoOperacao<RespostaEnvioImagemOutput>.Falha(new ErroSistema
        {
            CodigoErro = "E000C",
            Mensagem = "Erro ao enviar imagem via MuWhatsapp. " + (resposta.Message ?? resposta.ReturnJson)
        });
    }
}
