/*
 * Carries the result of sending a WhatsApp message: the API responses for the sends and their
 * attachments, a success flag and a message.
 */
using System.Collections.Generic;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;

namespace Enterprise.UseCases.MuWhatsapp
{
    public record EnviarMensagemWhatsappOutput
    {
        public List<EnviarWhatsappOutput> respostasApi { get; set; }
        public List<RespostaEnvioImagemOutput> respostasApiAnexos { get; set; }
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
    }
}
