/*
 * Data class linking a CodigoFci's origin ordem and item to an exit ordem and item and to an order
 * item, with quantity, creation time and user.
 */
using System;

namespace Enterprise.Models
{
    public class RelacionaFciEntradaSaida
    {
        public int Id { get; set; }
        public string CodigoFci { get; set; }
        public int NumeroOrdemOrigemFci { get; set; }
        public string ItemOrigemFci { get; set; }
        public int NumeroOrdemSaidaFci { get; set; }
        public string ItemSaidaFci { get; set; }
        public int NumeroPedidoFci { get; set; }
        public int ItemPedidoFci { get; set; }
        public decimal Quantidade { get; set; }
        public DateTime? CriadoEm { get; set; }
        public int OidUsuario { get; set; }
    }
}
