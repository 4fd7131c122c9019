/*
 * Data class pairing PedidoAtacado/ItemAtacado with PedidoVarejo/ItemVarejo.
 */
using System;

namespace Enterprise.Models
{
    public class RelacionaPedidoAtacadoVarejo
    {
        public int Id { get; set; }
        public int PedidoAtacado { get; set; }
        public int ItemAtacado { get; set; }
        public int PedidoVarejo { get; set; }
        public int ItemVarejo { get; set; }
    }
}
