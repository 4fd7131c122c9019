/*
 * Links a CupomDesconto, by IdCupomDesconto and by reference, to a client oid, order and ordem
 * numbers, and an e-commerce order number. It also holds the discount value, an optional update
 * time, and Pedido and NotaFiscalSaida references.
 */
using System;

namespace Enterprise.Models
{
    public class CupomDescontoControle
    {
        public int Id { get; set; }
        public int IdCupomDesconto { get; set; }
        public int OidCliente { get; set; }
        public int NumeroPedido { get; set; }
        public int NumeroOrdem { get; set; }
        public string NumeroPedidoECommerce { get; set; }
        public decimal ValorDesconto { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public CupomDesconto CupomDesconto { get; set; }
        public Pedido Pedido { get; set; }
        public NotaFiscalSaida NotaFiscalSaida { get; set; }
    }
}
