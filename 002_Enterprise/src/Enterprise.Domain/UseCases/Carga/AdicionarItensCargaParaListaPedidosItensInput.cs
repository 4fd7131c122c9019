/*
 * Record carrying a branch code, a validation flag and a list of per-order entries; all three are
 * nullable, so absent values arrive as null.
 */
namespace Enterprise.UseCases.Carga
{
    public record AdicionarItensCargaParaListaPedidosItensInput
    {
        public string? FilialDaCarga { get; set; }
        public bool? ValidarReservaLote { get; set; }

        public IList<PedidoCarga_AdicionarItensCargaParaListaPedidosItensInput>? Pedidos { get; set; }
    }
}
