/*
 * Wraps a single PedidoDeCompraOutput, which stays null until a caller assigns it.
 */
using Enterprise.UseCases.PedidoDeCompra.Contratos;

namespace Enterprise.UseCases.PedidoDeCompra;

public class CadastrarPedidoDeCompraOutput
{
    public PedidoDeCompraOutput PedidoDeCompra { get; set; }
}
