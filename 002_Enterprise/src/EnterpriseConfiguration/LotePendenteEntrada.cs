/*
 * Entity linking an entry order item to a purchase order item and a product, with the pending
 * branch and a Pendente flag; properties only.
 */
using System;

namespace Enterprise.Models
{
    public class LotePendenteEntrada
    {
        public int NumeroOrdemEntrada { get; set; }
        public string ItemEntrada { get; set; }
        public int ItemPedido { get; set; }
        public int NumeroPedido { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoFilialPendente { get; set; }
        public bool Pendente { get; set; }
    }
}
