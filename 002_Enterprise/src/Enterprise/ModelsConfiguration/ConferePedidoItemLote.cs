/*
 * Holds a single NumeroOrdem value and nothing else.
 */
using System;

namespace Enterprise.Models
{
    public class ConferePedidoItemLote
    {
        public int NumeroOrdem { get; set; }
    }
}
