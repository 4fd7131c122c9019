/*
 * Plain history row for a purchase order: item, release code, date, branch, note text, order
 * number and user Oid.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoPedidoCompra
    {
        public int Item { get; set; }
        public string CodigoSenhaLiberacao { get; set; }
        public DateTime? Data { get; set; }
        public string CodigoFilial { get; set; }
        public string Historico { get; set; }
        public int NumeroPedido { get; set; }
        public int OidUsuario { get; set; }
    }
}
