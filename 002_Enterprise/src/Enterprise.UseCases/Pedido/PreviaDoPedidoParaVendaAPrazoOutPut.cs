/*
 * One installment preview entry. It holds the row's document type Oid, date and amounts, plus the
 * name and Tipo taken from the document type lookup; both are null when that lookup finds nothing.
 */
using System.Linq.Expressions;

namespace Enterprise.UseCases.Pedido
{
    public record PreviaDoPedidoParaVendaAPrazoOutPut
    {
        public int? OidTipoDocumento { get; set; }
        public string NomeTipoDocumento { get; set; }
        public DateTime? DataPrevisaoRecebimento { get; set; }
        public decimal ValorPrevisto { get; set; }
        public bool ReceberNaEntrega { get; set; }
        public int? NumeroParcela { get; set; }
        public int? Item { get; set; }
        public int? Tipo { get; set; }
    }   
}
