/*
 * Input for the regional listing, where both oids must be positive.
 */
namespace Enterprise.UseCases.Filial;

public record FilialPorRegionalCompraInput
{
    public int RegionalOid { get; set; }
    public int UsuarioOid { get; set; }
}
