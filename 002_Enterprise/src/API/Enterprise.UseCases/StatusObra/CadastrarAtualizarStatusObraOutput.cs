/*
 * Returns the saved status entity from the create-or-update use case.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.StatusObra;

public record class CadastrarAtualizarStatusObraOutput
{
    public Models.StatusObra StatusObra { get; set; } = null!;
}
