/*
 * Input for creating or updating a work status, where a null or zero Id means creation.
 */
namespace Enterprise.UseCases.StatusObra;

public record class CadastrarAtualizarStatusObraInput
{
    public int? Id { get; set; }

    public string Nome { get; set; } = null!;

    public bool Inativo { get; set; }

    public int? UsuarioOid { get; set; }
}
