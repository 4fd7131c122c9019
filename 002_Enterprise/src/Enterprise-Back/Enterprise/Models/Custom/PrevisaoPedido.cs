/*
 * One forecast installment of a sales order. It points back to its Pedido and optionally to a
 * CarenciaParcela, and holds the expected date and value and the receipt date and value.
 */
using System;

namespace Enterprise.Models
{
    public class PrevisaoPedido
    {
        public int Item { get; set; }

        public int NumeroPedido { get; set; }

        public string CodigoFilial { get; set; }

        public int TipoDocumento { get; set; }

        public int TipoParcela { get; set; }

        public int NumeroParcelas { get; set; }

        /// <summary>
        /// Nullable, so a forecast can exist without a CarenciaParcela.
        /// </summary>
        public int? CarenciaParcelaOid { get; set; }

        public DateTime? DataPrevisto { get; set; }

        public decimal ValorPrevisto { get; set; }

        public Pedido Pedido { get; set; }

        public bool ReceberNaEntrega { get; set; }

        public CarenciaParcela CarenciaParcela { get; set; }

        public int ClienteOid { get; set; }

        public int? DocOrigem { get; set; }

        public int ContaPorta { get; set; }

        public int? OidContaPag { get; set; }

        public string Tpo { get; set; }

        public int OidCaixa { get; set; }

        /// <summary>
        /// The receipt fields are nullable, unlike ValorPrevisto, which reads 0 when unset.
        /// </summary>
        public DateTime? DataRecebimento { get; set; }

        public decimal? ValorRecebido { get; set; }
    }
}
