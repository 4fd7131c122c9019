using System.Collections.Generic;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    /// <summary>
    /// Resposta da MuWhatsapp Api ao enviar imagem/arquivo (send-image, send-file).
    /// </summary>
    public record RespostaEnvioImagemOutput
    {
        /// <summary>
        /// status, message and session are kept as the raw strings the API sends back.
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// A list, so one send can report several items. It stays null when the payload has no
        /// response field.
        /// </summary>
        public List<RespostaEnvioImagemItem> response { get; set; }
        public string message { get; set; }
        public string session { get; set; }
    }

    /// <summary>
    /// Resposta da MuWhatsapp Api ao iniciar sessão (start-session).
    /// </summary>
    public record InicioSessaoOutput
    {
        public string status { get; set; }
        public string qrcode { get; set; }
        public string urlcode { get; set; }
        public string version { get; set; }
        public string session { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Resposta da MuWhatsapp Api para GET message-by-id/{id}.
    /// </summary>
    public record StatusMensagemOutput
    {
        public string status { get; set; }
        public StatusMensagemResponse response { get; set; }
    }

    public record StatusMensagemResponse
    {
        public StatusMensagemData data { get; set; }
    }

    /// <summary>
    /// Dados da mensagem: ack (-1 erro, 0 pendente, 1 enviada ao servidor, 2 entregue, 3 lida, 4 reproduzida).
    /// </summary>
    public record StatusMensagemData
    {
        public string id { get; set; }
        /// <summary>
        /// A non-nullable int, so a payload without ack reads as 0, which is the pending value.
        /// </summary>
        public int ack { get; set; }
        public bool viewed { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        /// <summary>
        /// Nullable so a payload without t still deserializes; it then stays null rather than zero.
        /// </summary>
        public long? t { get; set; }
    }
}
