/*
 * Builds one MensagemWhatsappTelemetria document from a WhatsApp send attempt. It stores only
 * metadata, never the message body. ParaTexto and ParaArquivo fill the same fields: the message id
 * comes from the first item of the MuWhatsapp response, and origin, document and event come from
 * the optional context. The result is ENVIADO only when the REST call reports Success; otherwise
 * it is FALHA, with a shortened error from ResumirErro.
 */
using System;
using System.Linq;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.REST.Comum;

namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

/// <summary>
/// Monta o documento de telemetria da mensagem a partir do input, da resposta do MuWhatsapp e do contexto.
/// </summary>
public static class MontarTelemetriaWhatsapp
{
    public static MensagemWhatsappTelemetria ParaTexto(
        string sessao,
        string destinatario,
        EnviarMensagemWhatsappInput dados,
        RestReturn<EnviarWhatsappOutput> resposta,
        TelemetriaWhatsappContexto contexto)
    {
        MensagemEnviada mensagem = resposta?.Data?.response?.FirstOrDefault();

        // A null context falls back to origin WRAPPER. A null response yields FALHA with the error
        // text Erro desconhecido. Here tamanho is the character count of the text, not its byte
        // size.
        return new MensagemWhatsappTelemetria
        {
            sessao = sessao,
            tipoSessao = DerivarSessaoWhatsapp.ObterTipo(sessao),
            remetente = mensagem?.from,
            destinatario = destinatario,
            tipoMensagem = "TEXTO",
            tamanho = dados?.Mensagem?.Length ?? 0,
            origem = contexto?.origem ?? "WRAPPER",
            documento = contexto?.documento,
            evento = contexto?.evento,
            messageId = mensagem?.id,
            resultado = resposta?.Success == true ? "ENVIADO" : "FALHA",
            erro = resposta?.Success == true ? null : ResumirErro(resposta),
            criadoEm = DateTime.UtcNow
        };
    }

    public static MensagemWhatsappTelemetria ParaArquivo(
        string sessao,
        string destinatario,
        AnexoWhatsappInput arquivo,
        string mimeType,
        RestReturn<RespostaEnvioImagemOutput> resposta,
        TelemetriaWhatsappContexto contexto)
    {
        RespostaEnvioImagemItem mensagem = resposta?.Data?.response?.FirstOrDefault();

        // The sender is always null on this path. tipoMensagem is IMAGEM for any MIME type
        // starting with image/ in any letter case, such as IMAGE/PNG, and ARQUIVO for other types
        // or null.
        return new MensagemWhatsappTelemetria
        {
            sessao = sessao,
            tipoSessao = DerivarSessaoWhatsapp.ObterTipo(sessao),
            remetente = null,
            destinatario = destinatario,
            tipoMensagem = mimeType != null && mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) ? "IMAGEM" : "ARQUIVO",
            tamanho = CalcularBytesBase64(arquivo?.Anexo),
            origem = contexto?.origem ?? "WRAPPER",
            documento = contexto?.documento,
            evento = contexto?.evento,
            messageId = mensagem?.id,
            resultado = resposta?.Success == true ? "ENVIADO" : "FALHA",
            erro = resposta?.Success == true ? null : ResumirErro(resposta),
            criadoEm = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Estimates the decoded byte count without decoding, and returns 0 for blank input. A data URL
    /// prefix up to the first comma is dropped first, so data:image/png;base64,AAAA is measured as
    /// AAAA.
    /// </summary>
    private static long CalcularBytesBase64(string valor)
    {
        if (string.IsNullOrWhiteSpace(valor))
           return 0;

        string base64 = valor.Contains(",") ? valor[(valor.IndexOf(",", StringComparison.Ordinal) + 1)..] : valor;
        base64 = base64.Trim();
        if (base64.Length == 0)
            return 0;

        // Every 4 characters carry 3 bytes, minus the trailing padding: AAAA gives 3, AAA= gives 3
        // - 1 = 2, and AA== gives 3 - 2 = 1.
        var padding = base64.EndsWith("==") ? 2 : base64.EndsWith("=") ? 1 : 0;
        return Math.Max(0, (base64.Length * 3) / 4 - padding);
    }

    /// <summary>
    /// Prefers the response Message, then the payload's ToString, then a fixed fallback. Line
    /// breaks become spaces so the error stays on one line, and the text is cut to 180 characters,
    /// so a 250-character message keeps its first 180.
    /// </summary>
    private static string ResumirErro<T>(RestReturn<T> resposta)
    {
        string descricao = resposta?.Message ?? resposta?.Data?.ToString() ?? "Erro desconhecido";
        descricao = descricao.Replace("\r", " ").Replace("\n", " ").Trim();
        return descricao.Length > 180 ? descricao[..180] : descricao;
    }
}
