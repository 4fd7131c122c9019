/*
 * Shapes the reply to a send. It carries a status, message and session string, plus a list of sent
 * messages. Each message has a nested Sender record and a long timestamp. No type here has any
 * logic.
 */
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public class EnviarWhatsappOutput
    {
        /// <summary>
        /// This has no initializer, so it stays null until assigned, and callers must check it
        /// before iterating.
        /// </summary>
        public List<MensagemEnviada> response { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string session { get; set; }

    }

    public class MensagemEnviada
    {
        public string id { get; set; }
        public bool viewed { get; set; }
        public string body { get; set; }
        public string type { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public bool isNewMsg { get; set; }
        public bool fromMe { get; set; }
        public Sender sender { get; set; }
        public long timestamp { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// As a record, two Sender instances with equal id, name and pushname compare equal, unlike the
    /// MensagemEnviada class.
    /// </summary>
    public record Sender
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pushname { get; set; }
    }
}
