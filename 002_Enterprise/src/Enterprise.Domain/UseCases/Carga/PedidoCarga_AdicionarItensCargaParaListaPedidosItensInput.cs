/*
 * One entry of the order list: NumeroPedido is a non-nullable int, while OrdemEntrega and Itens
 * may be null.
 */
namespace Enterprise.UseCases.Carga
{
    public record PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput
    {
        public int NumeroPedido { get; set; }
        public int? OrdemEntrega { get; set; }

        public IList<int>? Itens { get; set; }
    }
}
