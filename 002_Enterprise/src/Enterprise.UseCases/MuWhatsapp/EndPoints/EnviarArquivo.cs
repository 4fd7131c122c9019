/*
 * Sends one or more base64 attachments as files to a main WhatsApp number and its copy numbers.
 * Every number is validated and formatted first, so an invalid one stops the call before anything
 * is posted. Each attachment then goes to each recipient in turn as a separate POST. Each POST is
 * recorded in telemetry. The first failed POST stops everything, reporting either a disconnected
 * session or a generic send error. PostFn is a settable delegate, so the HTTP call can be swapped
 * without touching Execute.
 */
using System.Net.Http.Headers;
using System.IO;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.Telemetria;
using Enterprise.REST.Comum;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

public class EnviarArquivo
{
    /// <summary>
    /// Replace this delegate to intercept the POST, for example in tests. By default it creates a
    /// new JsonHttpClient for every call.
    /// </summary>
    public Func<Uri, EnviarArquivoWhatsappInput, string, AuthenticationHeaderValue, RestReturn<RespostaEnvioImagemOutput>> PostFn { get; set; } =
        (uri, payload, mediaType, auth) =>
        {
            var client = new JsonHttpClient();
            return client.PostAsync<EnviarArquivoWhatsappInput, RespostaEnvioImagemOutput>(uri, payload, mediaType, auth, 1, false);
        };

    public ResultadoOperacao<List<RespostaEnvioImagemOutput>> Execute(
        string sessao,
        EnviarMensagemWhatsappInput dados,
        TelemetriaWhatsappContexto? contextoTelemetria = null)
    {
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + $"/api/{sessao}/send-file";
        var uri = new Uri(url);
        var token = TokenStorageWhatsapp.LoadToken(sessao);
        var authHeader = new AuthenticationHeaderValue("Bearer", token);
        // This list collects one response per successful (recipient, attachment) pair, ordered by
        // recipient and then by attachment.
        var respostas = new List<RespostaEnvioImagemOutput>();

        // Valida e formata para o padrão com DDI
        var destinatarios = new List<string> { dados.Telefone };
        // The main number always comes first, followed by the copies in their given order.
        if (dados.ListaTelefoneCopia != null)
            destinatarios.AddRange(dados.ListaTelefoneCopia);

        List<string> telefonesFormatados = new();
        foreach (var tel in destinatarios)
        {
            // Any invalid number returns E000A at once, so nothing is sent, even for the numbers
            // already validated.
            if (!Validadores.ValidarTelefoneWhatsappParaEnvio(tel))
            {
                return ResultadoOperacao<List<RespostaEnvioImagemOutput>>.Falha(new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = $"Número de WhatsApp [{tel}] inválido."
                });
            }
            telefonesFormatados.Add(Validadores.FormatarTelefoneWhatsappParaEnvio(tel));
        }

        // Enviar os arquivos para cada destinatário
        foreach (var telformatado in telefonesFormatados)
        {
            // Example: two recipients and three attachments mean six POSTs, and six entries in the
            // result when all succeed.
            foreach (var anexo in dados.Anexos)
            {
                // Deduzir o mimetype pelo nome do arquivo
                var ext = Path.GetExtension(anexo.NomeArquivo)?.ToLowerInvariant();
                // The MIME type comes only from the lowercased extension. For example,
                // "Report.PDF" gives ".pdf" and so "application/pdf". An unknown or missing
                // extension falls back to "application/octet-stream".
                var mime = ext switch
                {
                    ".png" => "image/png",
                    ".jpg" => "image/jpeg",
                    ".jpeg" => "image/jpeg",
                    ".gif" => "image/gif",
                    ".pdf" => "application/pdf",
                    ".txt" => "text/plain",
                    ".doc" => "application/msword",
                    ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                    ".xls" => "application/vnd.ms-excel",
                    ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    ".csv" => "text/csv",
                    ".html" => "text/html",
                    ".htm" => "text/html",
                    ".xml" => "application/xml",
                    ".zip" => "application/zip",
                    _ => "application/octet-stream"
                };

                // Content is left unchanged only if it already starts with a data URI prefix for
                // exactly the deduced type. Otherwise "data:{mime};base64," is put in front.
                var base64WithPrefix = anexo.Anexo.StartsWith($"data:{mime};base64,")
                    ? anexo.Anexo
                    : $"data:{mime};base64,{anexo.Anexo}";

                // The target is always an individual contact, with no caption. The original file
                // name is sent as is.
                var payload = new EnviarArquivoWhatsappInput
                {
                    phone = telformatado,
                    isGroup = false,
                    isNewsletter = false,
                    isLid = false,
                    filename = anexo.NomeArquivo,
                    caption = null,
                    base64 = base64WithPrefix
                };

                // This goes through PostFn rather than a client directly, so an injected delegate
                // replaces every send.
                var resposta = PostFn(uri, payload, "application/json", authHeader);
                // Telemetry is written before the success check, so failed attempts are recorded
                // as well.
                TelemetriaWhatsappMensagens.Registrar(
                    MontarTelemetriaWhatsapp.ParaArquivo(sessao, telformatado, anexo, mime, resposta, contextoTelemetria));

                // A successful call with null Data is treated as a failure.
                if (resposta.Success && resposta.Data != null)
                {
                    respostas.Add(resposta.Data);
                }
                else
                {
                    // Message is preferred over the raw body here, which is the reverse order from
                    // EnviarWhatsapp.Execute.
                    var textoRetornoFalha = resposta.Message ?? resposta.ReturnJson;
                    // A "Disconnected" status in the failure text gives a session-specific
                    // message. Files already sent to earlier recipients are not undone, and the
                    // responses collected so far are dropped.
                    if (EnviarWhatsapp.RetornoIndicaSessaoDesconectada(textoRetornoFalha))
                    {
                        return ResultadoOperacao<List<RespostaEnvioImagemOutput>>.Falha(new ErroSistema
                        {
                            CodigoErro = "E000C",
                            Mensagem = EnviarWhatsapp.MontarMensagemSessaoDesconectada(sessao)
                        });
                    }

                    // Any other failure reports E000C, followed by the server or client text.
                    return ResultadoOperacao<List<RespostaEnvioImagemOutput>>.Falha(new ErroSistema
                    {
                        CodigoErro = "E000C",
                        Mensagem = "Erro ao enviar arquivo via MuWhatsapp. " + textoRetornoFalha
                    });
                }
            }
        }
        // This is reached only when every pair succeeded. With an empty attachment list, it
        // returns an empty list.
        return ResultadoOperacao<List<RespostaEnvioImagemOutput>>.Sucesso(respostas);
    }
}
