using System.Linq.Expressions;
using Enterprise.UseCases.Espelhos;

namespace Enterprise.UseCases.Pedido
{
    public class ListarPreviaDoPedidoParaVendaAPrazoOutPut
    {
        public List<PreviaDoPedidoParaVendaAPrazoOutPut> PrevisoesPedidos { get; set; }
    }   
}
