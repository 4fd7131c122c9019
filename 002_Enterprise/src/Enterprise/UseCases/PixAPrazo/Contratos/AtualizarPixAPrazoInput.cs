/*
 * Settable record holding a status, an observation, a request's return text and a webhook payload.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public record AtualizarPixAPrazoeHistoricoInput
    {
        public string Status { get; set; }
        public string Observacao { get; set; }

        public string RetornoRequisicao { get; set; }

        public string PayloadWebhook { get; set; }


    }
}
