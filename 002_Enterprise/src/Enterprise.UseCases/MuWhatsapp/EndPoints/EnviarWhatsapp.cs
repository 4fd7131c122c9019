/*
 * Sends one text message to a main WhatsApp number and to each copy number, with a separate POST
 * per number through the replaceable PostFn. All numbers are validated and formatted before any
 * request, so one invalid number sends nothing. Each response is re-parsed if needed and recorded
 * in telemetry. The overall result is success only if every POST succeeded. Otherwise a
 * disconnected session takes priority over a joined list of errors. The two public static helpers
 * are also used by EnviarArquivo to detect and report a disconnected session.
 */
using Enterprise.REST.Comum;
using System.Net.Http.Headers;
using System.Text.Json;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.UseCases.MuWhatsapp.Telemetria;
using Enterprise.Validacoes;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints;

/// <summary>
/// Implementação do endpoint para enviar mensagens via MuWhatsapp API.
/// Possui injeção de POST function para testabilidade.
/// </summary>

public class EnviarWhatsapp
{
    // Função injetável para POST, default real JsonHttpClient() é usada
    public Func<Uri, EnviarWhatsappInput, string, AuthenticationHeaderValue, RestReturn<EnviarWhatsappOutput>> PostFn { get; set; } =
        (uri, payload, mediaType, auth) =>
        {
            var client = new JsonHttpClient();
            return client.PostAsync<EnviarWhatsappInput, EnviarWhatsappOutput>(uri, payload, mediaType, auth, 1, false);
        };

    public ResultadoOperacao<List<EnviarWhatsappOutput>> Execute(
        string sessao,
        EnviarMensagemWhatsappInput dados,
        TelemetriaWhatsappContexto? contextoTelemetria = null)
    {
        // The main number is checked first, so its error is reported before any copy number's.
        if (!Validadores.ValidarTelefoneWhatsappParaEnvio(dados?.Telefone))
            return _TelefoneInvalido(dados?.Telefone);

        var telefonePrincipal = Validadores.FormatarTelefoneWhatsappParaEnvio(dados.Telefone);

        // The copies are formatted up front, so the send loop below only handles values that
        // passed validation.
        var telefonesExtras = new List<string>();
        if (dados.ListaTelefoneCopia != null)
        {
            foreach (var telCopia in dados.ListaTelefoneCopia)
            {
                if (!Validadores.ValidarTelefoneWhatsappParaEnvio(telCopia))
                    return _TelefoneInvalido(telCopia);
                telefonesExtras.Add(Validadores.FormatarTelefoneWhatsappParaEnvio(telCopia));
            }
        }
        
        var url = ConstantesMuWhatsapp.GetUrlApiMuWhatsapp() + $"/api/{sessao}/send-message";
        var uri = new Uri(url);
        var token = TokenStorageWhatsapp.LoadToken(sessao);
        var authHeader = new AuthenticationHeaderValue("Bearer", token);
        
        var payload = new EnviarWhatsappInput
        {
            phone = telefonePrincipal,
            isGroup = false,
            isNewsletter = false,
            isLid = false,
            message = dados.Mensagem
        };

        // The main number is sent first and its response stays at index 0 of the result list.
        var resposta = PostFn(uri, payload, "application/json", authHeader);
        // This runs before telemetry, so the recorded entry sees the parsed Data even when the
        // client did not bind it.
        FazerFallbackManualSeNecessario(resposta);

        TelemetriaWhatsappMensagens.Registrar(
            MontarTelemetriaWhatsapp.ParaTexto(sessao, telefonePrincipal, dados, resposta, contextoTelemetria));

        var respostas = new List<RestReturn<EnviarWhatsappOutput>> { resposta };
        
        // Copies are sent in sequence and in list order. A failed copy does not stop the rest from
        // being sent.
        foreach (var telefoneExtra in telefonesExtras)
        {
            var payloadCopia = new EnviarWhatsappInput
            {
                phone = telefoneExtra,
                isGroup = false,
                isNewsletter = false,
                isLid = false,
                message = dados.Mensagem
            };

            var respostaExtra = PostFn(uri, payloadCopia, "application/json", authHeader);
            FazerFallbackManualSeNecessario(respostaExtra);

            TelemetriaWhatsappMensagens.Registrar(
                MontarTelemetriaWhatsapp.ParaTexto(sessao, telefoneExtra, dados, respostaExtra, contextoTelemetria));

            respostas.Add(respostaExtra);
        }
        
        // Example: main plus two copies, all successful, returns three outputs in send order.
        if (respostas.All(r => r.Success))
        {
            var outputs = respostas.Select(r => r.Data!).ToList();
            return ResultadoOperacao<List<EnviarWhatsappOutput>>.Sucesso(outputs);
        }

        // If any response reports a disconnected session, that takes priority over listing the
        // individual errors. The raw body is checked before Message.
        if (respostas.Any(r =>
                RetornoIndicaSessaoDesconectada(r.ReturnJson ?? r.Message)))
        {
            return ResultadoOperacao<List<EnviarWhatsappOutput>>.Falha(new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = MontarMensagemSessaoDesconectada(sessao),
            });
        }

        // Only the failures contribute text. Each takes the first non-null of the parsed message,
        // the client message, the raw body, or "Erro desconhecido". For example, failures "A" and
        // "B" join into "A. B".
        var mensagens = respostas
            .Where(r => !r.Success)
            .Select(r => r?.Data?.message ?? r?.Message ?? r?.ReturnJson ?? "Erro desconhecido")
            .ToList();

        return ResultadoOperacao<List<EnviarWhatsappOutput>>.Falha(new ErroSistema
        {
            CodigoErro = "E000C",
            Mensagem = "Erro ao enviar mensagem via MuWhatsapp Api. " + string.Join(". ", mensagens)
        });
    }

    /// <summary>
    /// A null or blank session name is shown as "não informada".
    /// </summary>
    public static string MontarMensagemSessaoDesconectada(string? sessao)
    {
        var s = string.IsNullOrWhiteSpace(sessao) ? "não informada" : sessao;
        return $"Sessão [{s}] desconectada. Verifique se a sessão do WhatsApp está sincronizada.";
    }

    /// <summary>
    /// The method is true only for a JSON body whose "status" equals "Disconnected" in any letter
    /// case, for example {"status":"disconnected"}. Null, blank, plain text, or invalid JSON gives
    /// false.
    /// </summary>
    public static bool RetornoIndicaSessaoDesconectada(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        try
        {
            var status = JsonSerializer.Deserialize<StatusResponse>(
                raw,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // A valid body without a status field deserializes with status null, which gives
            // false.
            return string.Equals(status?.status, "Disconnected", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // A parse failure is treated as "not disconnected", so the caller falls back to the
            // generic error path.
            return false;
        }
    }

    private static ResultadoOperacao<List<EnviarWhatsappOutput>> _TelefoneInvalido(string? telefone)
    {
        return ResultadoOperacao<List<EnviarWhatsappOutput>>.Falha(new ErroSistema
        {
            CodigoErro = "E000A",
            Mensagem = $"Número de WhatsApp [{telefone}] inválido."
        });
    }

    /// <summary>
    /// This minimal shape only reads the top-level "status" and ignores every other field.
    /// </summary>
    private class StatusResponse
    {
        public string? status { get; set; }
    }

    // Método privado para fallback manual (caso Data seja null mas ReturnJson preenchido)
    private void FazerFallbackManualSeNecessario(RestReturn<EnviarWhatsappOutput> resposta)
    {
        // Only fills Data when the client left it null and there is a raw body. Matching is
        // case-insensitive, so differently cased keys still bind.
        if (resposta.Data == null && !string.IsNullOrWhiteSpace(resposta.ReturnJson))
        {
            try
            {
                resposta.Data = System.Text.Json.JsonSerializer.Deserialize<EnviarWhatsappOutput>(
                    resposta.ReturnJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // The success log runs even when the body was the JSON literal null, in which case
                // Data stays null.
                Console.WriteLine("Parse manual bem-sucedido");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao parsear retorno JSON: " + ex.Message);
            }
        }
    }
}
