/*
 * Record holding a representative's Codrep, Nome, Cgc and Oid.
 */
namespace Enterprise.Application.ContextoRepresentante.Inputs;

public record class RepresentanteOutput
{
    /// <summary>
    /// default! leaves these strings null and only silences nullable warnings.
    /// </summary>
    public string Codrep { get; set; } = default!;
    public string Nome { get; set; } = default!;
    public string Cgc { get; set; } = default!;
    public int Oid { get; set; } = default!;
}
