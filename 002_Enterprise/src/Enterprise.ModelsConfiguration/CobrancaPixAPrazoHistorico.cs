/*
 * Status entry of a deferred Pix charge, linked through IDIntegracaoCobrancaPIXAPrazo and the
 * CobrancaPixAPrazo reference. It holds the request reply, a note, the user and the webhook
 * payload.
 */
using System;

namespace Enterprise.Models
{
    public class CobrancaPixAPrazoHistorico
    {
        public int ID { get; set; }
        public string IDIntegracaoCobrancaPIXAPrazo { get; set; }
        public DateTime? CriadoEm { get; set; }
        public string Status { get; set; }
        public string RetornoRequisicao { get; set; }
        public string Observacao { get; set; }
        public int OidUsuario { get; set; }
        public string PayloadWebhook { get; set; }
        public CobrancaPixAPrazo CobrancaPixAPrazo { get; set; }
    }
}
