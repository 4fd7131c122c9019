/*
 * Holds the order, customer, due date, amount, company, branch, PIX copy-and-paste code and
 * message text for a WhatsApp message about a PIX a prazo charge.
 */
using System;

namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
    public class EnviarWhatsappPixAPrazoInput
    {
        public int NumeroPedido { get; set; }
        public int OidItemCliente { get; set; }
        public string NomeCliente { get; set; }
        public DateTime? DataVencimento { get; set; }
        public decimal Valor { get; set; }
        public string NomeEmpresa { get; set; }
        public string PixCopiaECola { get; set; }
        public string TextoMensagem { get; set; }
        public string CodigoFilial { get; set; }
    }
}
