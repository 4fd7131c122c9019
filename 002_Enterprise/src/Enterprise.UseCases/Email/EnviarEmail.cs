/*
 * Builds an email from an EventoEmailInput and sends it over SMTP. `_` is the entry point: it runs
 * `_Enviar` and turns any exception into a failed ResultadoOperacao after logging it. `_Enviar`
 * sets up an SmtpClient from the input fields and sends the MailMessage built by `_CriarMensagem`.
 * `_CriarMensagem` picks HTML or plain text and adds the recipients. It decodes base64 inline
 * images into linked resources of one shared text/html view, and base64 attachments into memory
 * streams.
 */
using Enterprise.Logging;
using Enterprise.UseCases.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.Email
{
    public class EnviarEmail
    {
        /// <summary>
        /// Exceptions from client setup, base64 decoding or sending all end here; the error text
        /// interpolates `dados` through its ToString.
        /// </summary>
        public ResultadoOperacao<bool> _(EventoEmailInput dados)
        {
            try
            {
                return _Enviar(dados);
            }
            catch (Exception e)
            {
                log.Error("ERRO.: " + e.Message);

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e,
                    $"Erro ao enviar email dados: [{dados}]:");
            }
        }

        public ResultadoOperacao<bool> _Enviar(EventoEmailInput dados)
        {
            using var client = new SmtpClient(dados.ServidorSMTP);

            client.EnableSsl = dados.SSLTLS;
            // A null PortaSMTP falls back to 587.
            client.Port = dados.PortaSMTP ?? 587;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // The two settings are opposite. Without authentication the process default
            // credentials are used; with authentication explicit Usuario/Senha credentials are
            // set.
            client.UseDefaultCredentials = !dados.Autenticar ? true : false;
            client.Credentials = dados.Autenticar ? 
                    new NetworkCredential(dados.Usuario, dados.Senha) :
                    null;

            log.Info("Enviando e-mail");
            // The message is built here, so a bad address or bad base64 in `_CriarMensagem` also
            // propagates to `_`.
            client.Send(_CriarMensagem(dados));
            log.Info("E-mail enviado!");

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Status = StatusOperacao.SUCESSO
            };
        }

        public MailMessage _CriarMensagem(EventoEmailInput dados)
        {
            var corpoMensagem = dados.CorpoMensagem ?? string.Empty;
            var possuiImagensInline = dados.ImagensInline != null && dados.ImagensInline.Count > 0;
            // The body is sent as HTML if the flag is set, if it contains a recognised tag, or if
            // inline images exist, since those must hang off an HTML view. For example, "Olá<br>"
            // with the flag off still becomes HTML.
            var corpoEmHtml = dados.CorpoMensagemEmHtml || _CorpoMensagemPareceHtml(corpoMensagem) || possuiImagensInline;

            var mensagem = new MailMessage
            {
                From = new MailAddress(dados.Remetente),
                Subject = dados.Assunto,
                Body = corpoMensagem,
                IsBodyHtml = corpoEmHtml
            };

            // Null recipient lists are skipped by `?.`. Each entry goes through
            // MailAddressCollection.Add, which throws on an invalid address.
            dados.Destinatarios?.ForEach(destinatario =>
            {
                mensagem.To.Add(destinatario);
            });

            dados.DestinatariosEmCopia?.ForEach(destinatarioCopia =>
            {
                mensagem.CC.Add(destinatarioCopia);
            });

            dados.DestinatariosEmCopiaOculta?.ForEach(destinatarioCopiaOculta =>
            {
                mensagem.Bcc.Add(destinatarioCopiaOculta);
            });

            dados.ImagensInline?.ForEach(imagemInline =>
            {
                // The first image creates the text/html view from the body, and later images reuse
                // that same view.
                var htmlView = ObterOuCriarHtmlAlternateView(mensagem);
                // Invalid base64 throws a FormatException. The media type comes only from the file
                // name's extension.
                var recurso = new LinkedResource(new MemoryStream(Convert.FromBase64String(imagemInline.Imagem)), ObterMediaType(imagemInline.NomeArquivo))
                {
                    // ContentId is the identifier the HTML body refers to with a `cid:` URL.
                    ContentId = imagemInline.ContentId,
                    TransferEncoding = TransferEncoding.Base64
                };
                recurso.ContentType.Name = imagemInline.NomeArquivo;
                htmlView.LinkedResources.Add(recurso);
            });

            // Each attachment's Anexo is base64-decoded, and NomeArquivo becomes the attachment
            // name.
            if (dados.Anexos is not null)
                foreach (var anexo in dados.Anexos)
                    mensagem.Attachments.Add(new Attachment(new MemoryStream(Convert.FromBase64String(anexo.Anexo)), anexo.NomeArquivo));

            return mensagem;
        }

        private static bool _CorpoMensagemPareceHtml(string corpoMensagem)
        {
            if (string.IsNullOrWhiteSpace(corpoMensagem))
                return false;

            // Matches opening, closing or self-closing forms of the listed tags, with optional
            // attributes, ignoring case. For example, "<BR/>" and "</p>" match, while "a < b" or
            // "<xyz>" do not.
            return Regex.IsMatch(corpoMensagem,
                "<\\s*/?\\s*(html|body|div|span|p|br|hr|b|strong|i|em|s|strike|del|u|ul|ol|li|table|thead|tbody|tr|td|th|a|img|h[1-6])(\\s+[^<>]*)?\\s*/?\\s*>",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private static AlternateView ObterOuCriarHtmlAlternateView(MailMessage mensagem)
        {
            // Reuses an existing HTML view. A new one copies mensagem.Body, which is why the body
            // is set before images are added.
            foreach (var view in mensagem.AlternateViews)
                if (view.ContentType.MediaType == "text/html")
                    return view;

            var htmlView = AlternateView.CreateAlternateViewFromString(mensagem.Body, null, "text/html");
            mensagem.AlternateViews.Add(htmlView);
            return htmlView;
        }

        private static string ObterMediaType(string nomeArquivo)
        {
            // A null name gives an empty extension and therefore "image/png". Lowercasing maps
            // ".JPG" to "image/jpeg".
            var extensao = Path.GetExtension(nomeArquivo ?? string.Empty).ToLowerInvariant();

            return extensao switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".gif" => "image/gif",
                _ => "image/png"
            };
        }

        private Log log = new Log("EnviarEmail");
    }
}
