/*
 * Input for the credit sale installment preview: the order number, the filial code and the
 * document type Oid that the previews must match.
 */
using GalraRo.Core;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.Pedido 
{ 
    public record PreviaDoPedidoParaVendaAPrazoInput
    {
        public int NumeroPedido { get; set; }
        public string CodigoFilial { get; set; }
        public int OidTipoDocumento { get; set; }
    }
}
