/*
 * Input for the code lookup: it needs a positive UsuarioOid and a non-empty Codigo.
 */
namespace Enterprise.UseCases.Filial;

public record ObterFilialPorCodigoInput
{
    public string Codigo { get; set; }
    public int UsuarioOid { get; set; }
}
