/*
 * Input carrying a representative's Codrep and name, both null until set.
 */
namespace Enterprise.Application.ContextoRepresentante.Inputs;

public record class RepresentanteInput
{
    public string Codrep { get; set; } = default!;
    public string Nome { get; set; } = default!;
}
