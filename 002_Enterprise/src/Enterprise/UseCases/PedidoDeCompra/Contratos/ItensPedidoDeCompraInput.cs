/*
 * Describes one input item: product code, quantity and unit, unit price and unit discount, IPI
 * rate, and an optional sales-order item number.
 */
namespace Enterprise.UseCases.PedidoDeCompra.Contratos
{
    public record ItensPedidoDeCompraInput
    {
        public string CodigoProduto { get; set; }

        public decimal Quantidade { get; set; }

        public string Unidade { get; set; }

        public decimal PrecoUnitario { get; set; }

        public decimal ValorDescontoUnitario { get; set; }

        public decimal AliquotaIPI { get; set; }
        
        public int? ItemPedidoVenda { get; set; }
    }
}
