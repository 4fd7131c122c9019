/*
 * Plain data class: CodigoProduto, Executor, a decimal PrecoUnitario and an int NumeroItem.
 */
using System;

namespace Enterprise.Models
{
    public class ItemPedidoServico
    {
        public string CodigoProduto { get; set; }
        public string Executor { get; set; }
        public decimal PrecoUnitario { get; set; }
        public int NumeroItem { get; set; }
    }
}
