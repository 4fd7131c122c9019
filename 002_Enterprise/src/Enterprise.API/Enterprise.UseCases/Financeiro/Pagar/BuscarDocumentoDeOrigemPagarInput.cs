/*
 * Record holding one optional integer key, Oid, for a lookup request.
 */
namespace Enterprise.UseCases.Financeiro.Pagar;

public record BuscarDocumentoDeOrigemPagarInput
{
    public int? Oid { get; set; }
}
