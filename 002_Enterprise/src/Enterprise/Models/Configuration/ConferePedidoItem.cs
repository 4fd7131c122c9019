/*
 * Data holder with no logic. QuantidadeConferida is a non-nullable decimal, so an unset value
 * reads as zero.
 */
using System;

namespace Enterprise.Models
{
    public class ConferePedidoItem
    {
        public string CodigoProduto { get; set; }
        public int NumeroLista { get; set; }
        public decimal QuantidadeConferida { get; set; }
        public int NumeroPedido { get; set; }
        public int NumeroOrdem { get; set; }
        public string CodigoItemVolume { get; set; }
        public string Item { get; set; }
    }
}
