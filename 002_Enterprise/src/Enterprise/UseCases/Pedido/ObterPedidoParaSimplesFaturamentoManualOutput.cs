/*
 * Mutable record holding one order's summary data; as a record, two instances compare equal when
 * all seven properties match.
 */
using System;

namespace Enterprise.UseCases.Pedido;

public record ObterPedidoParaSimplesFaturamentoManualOutput
{
    public string CodigoFilial { get; set; }
    public int NumeroPedido { get; set; }
    public DateTime DataVenda { get; set; }
    public string NomeCliente { get; set; }
    public string NomeVendedor { get; set; }
    public decimal TotalPedido { get; set; }
    public string TPOPedido { get; set; }
}
