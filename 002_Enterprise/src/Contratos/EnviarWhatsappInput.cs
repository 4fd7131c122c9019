/*
 * Holds one outgoing message request as settable properties: a phone string, three boolean flags,
 * the message text and an options string.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public class EnviarWhatsappInput
    {
        public string phone { get; set; }
        public bool isGroup { get; set; }
        public bool isNewsletter { get; set;}
        public bool isLid { get; set; }
        public string message { get; set; }
        public string options { get; set;}
    }
}
