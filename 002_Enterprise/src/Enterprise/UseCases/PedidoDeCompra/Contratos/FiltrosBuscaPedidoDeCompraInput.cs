/*
 * Holds search criteria: an optional date range, a page size and page number, and an optional user
 * id.
 */
namespace Enterprise.UseCases.PedidoDeCompra.Contratos
{
    public record FiltrosBuscaPedidoDeCompraInput
    {
        public DateTime? DataInicial { get; set; }

        public DateTime? DataFinal { get; set; }
        
        public int TamanhoPagina { get; set; }
        
        public int NumeroPagina { get; set; }
        
        public int? UsuarioOid { get; set; }
    }
}
