/*
 * Describes one payment-plan rule of a promotion: plan, promotion and document-type ids,
 * installment count, optional maximum grace and down payment, condition texts, and navigation to
 * the payment form and document type.
 */
using System;

namespace Enterprise.Models
{
    public class PromocaoPlano
    {
        public int Oid { get; set; }
        public int OidPlanoPagamento { get; set; }
        public int OidPromocao { get; set; }
        public int OidTipoDocumento { get; set; }
        public int NumeroParcelas { get; set; }
        public int? CarenciaMaxima { get; set; }
        public string CondicaoParcela { get; set; }
        public string CondicaoCarencia { get; set; }
        public int? Entrada { get; set; }
        public bool AplicaTaxaPadrao { get; set; }
        public FormaDePagar FormaDePagamento { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
    }
}
