/*
 * Carries the saved phase entity back to the caller.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.FaseObra;

public record CadastrarAtualizarFaseObraOutput
{
    public Enterprise.Models.FaseObra FaseObra { get; set; }
}
