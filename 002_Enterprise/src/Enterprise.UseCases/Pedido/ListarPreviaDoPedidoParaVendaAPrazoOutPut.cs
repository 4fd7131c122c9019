/*
 * Wraps the list of installment preview entries returned for a credit sale order.
 */
using System.Linq.Expressions;

namespace Enterprise.UseCases.Pedido
{
    public class ListarPreviaDoPedidoParaVendaAPrazoOutPut
    {
        public List<PreviaDoPedidoParaVendaAPrazoOutPut> PrevisoesPedidos { get; set; }
    }   
}
