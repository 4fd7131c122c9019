/*
 * Maps an internal NumeroPedido to a platform's text order number, with the origin key, the order
 * date and the linked VendaRegistradaCaixa.
 */
using System;

namespace Enterprise.Models
{
    public class PedidoECommerce : BaseTabela
    {
        public int NumeroPedido { get; set; }

        public string NumeroPedidoECommerce { get; set; }

        public int OidOrigemNumeroPedidoECommerce { get; set; }

        public DateTime DataPedido { get; set; }

        public VendaRegistradaCaixa VendaRegistradaCaixa { get; set; }
    }
}
