/*
 * Filter with one optional Oid, also used to pick the not-found message.
 */
namespace Enterprise.UseCases.Financeiro.Receber;

public record BuscarDocumentoDeOrigemReceberInput
{
    public int? Oid { get; set; }
}
