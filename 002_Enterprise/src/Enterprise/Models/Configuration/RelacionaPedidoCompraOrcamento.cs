/*
 * Data holder with no logic. NumeroPedidoCompra is nullable, and ItemCompra is a string while
 * ItemVenda is an int.
 */
namespace Enterprise.Models
{
    public class RelacionaPedidoCompraOrcamento
    {
        public int Id { get; set; }
        public int? NumeroPedidoCompra { get; set; }
        public string ItemCompra { get; set; }
        public int ItemVenda { get; set; }
        public decimal Quantidade { get; set; }
        public int NumeroOrdemNota { get; set; }
    }
}
