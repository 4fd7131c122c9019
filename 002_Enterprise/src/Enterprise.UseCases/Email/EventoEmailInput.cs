using System.Collections.Generic;

namespace Enterprise.UseCases.Contratos
{
    /// <summary>
    /// Dados de um e-mail a ser enfileirado (POST api/Eventos/email) e enviado pelo EnvioEmailEventHandler.
    /// </summary>
    public class EventoEmailInput
    {
        public string Remetente { get; set; }

        public List<string> Destinatarios { get; set; }

        public List<string> DestinatariosEmCopia { get; set; }

        public List<string> DestinatariosEmCopiaOculta { get; set; }

        public string Assunto { get; set; }

        public string CorpoMensagem { get; set; }

        /// <summary>
        /// Força o corpo da mensagem como HTML.
        /// </summary>
        public bool CorpoMensagemEmHtml { get; set; }

        public List<AnexoEmailInput> Anexos { get; set; }

        public List<ImagemInlineEmailInput> ImagensInline { get; set; }

        public string ServidorSMTP { get; set; }

        /// <summary>
        /// Porta do servidor SMTP; quando não informada usa-se 587.
        /// </summary>
        public int? PortaSMTP { get; set; }

        public string Usuario { get; set; }

        public string Senha { get; set; }

        public bool SSLTLS { get; set; }

        public bool Autenticar { get; set; }

        /// <summary>
        /// Valores de <see cref="Enterprise.TipoEmail"/> (ORCAMENTO, PEDIDO_COMPRA, BOLETO, RELATORIO, MENSAGERIA).
        /// </summary>
        public string TipoEmail { get; set; }

        /// <summary>
        /// Número do pedido, do pedido de compra, id do CONTROLEBOLETOEMAIL ou do CONTROLEMENSAGERIA, conforme o TipoEmail.
        /// </summary>
        public int IdentificadorTipoEmail { get; set; }

        public int OidUsuario { get; set; }

        public int OidEmpresa { get; set; }
    }

    public class AnexoEmailInput
    {
        public string NomeArquivo { get; set; }

        /// <summary>
        /// Conteúdo do anexo em Base64.
        /// </summary>
        public string Anexo { get; set; }
    }

    public class ImagemInlineEmailInput
    {
        public string NomeArquivo { get; set; }

        public string ContentId { get; set; }

        /// <summary>
        /// Conteúdo da imagem em Base64.
        /// </summary>
        public string Imagem { get; set; }
    }

    /// <summary>
    /// Retorno dos casos de uso que enfileiram eventos (e-mail, WhatsApp).
    /// </summary>
    public class AdiconarEventoSucessoOutput
    {
        public bool Sucesso { get; set; }

        public string Mensagem { get; set; }
    }
}
