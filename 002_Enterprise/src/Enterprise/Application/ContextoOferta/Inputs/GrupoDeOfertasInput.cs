/*
 * Input carrying only an offer group's name, which stays null until set.
 */
namespace Enterprise.Application.ContextoOferta.Inputs;

public record class GrupoDeOfertasInput
{
    public string Nome { get; set; } = default!;
}
