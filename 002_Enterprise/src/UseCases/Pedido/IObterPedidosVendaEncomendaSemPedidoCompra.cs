/*
 * Lists made-to-order sales orders that have no purchase order, returning
 * ObterPedidosVendaEncomendaSemPedidoCompra.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Pedido.ObterPedidosVendaEncomendaSemPedidoCompra;

namespace Enterprise.UseCases.Pedido;

public interface IObterPedidosVendaEncomendaSemPedidoCompra
{
    ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);

}
