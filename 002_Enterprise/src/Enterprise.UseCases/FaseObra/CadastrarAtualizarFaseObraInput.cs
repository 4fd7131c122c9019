/*
 * Request data for creating or updating a phase; Id decides which.
 */
namespace Enterprise.UseCases.FaseObra;

public record CadastrarAtualizarFaseObraInput
{
    public int? Id { get; set; }
    public string Nome { get; set; }
    public bool Inativo { get; set; }
    public int? UsuarioOid { get; set; }
}
