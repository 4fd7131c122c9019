/*
 * Data record holding an item's Oid, name and optional SuperOid.
 */
namespace Enterprise.UseCases.TipoDocumento;

public record ObterTiposDeCompromissoChequeOutput
{
    public int Oid { get; set; }
    public string? Nome { get; set; }
    public int? SuperOid { get; set; }
}
