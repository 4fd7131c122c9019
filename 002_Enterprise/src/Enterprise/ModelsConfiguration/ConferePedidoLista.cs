/*
 * Pairs a product code with NumeroLista, NumeroPedio and NumeroOrdem values.
 */
using System;

namespace Enterprise.Models
{
    public class ConferePedidoLista
    {
        public string CodigoProduto { get; set; }
        public int NumeroLista { get; set; }
        public int NumeroPedio { get; set; }
        public int NumeroOrdem { get; set; }
    }
}
