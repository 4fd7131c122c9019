/*
 * Result holder carrying the saved address entity, which may be null.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.Endereco
{
    public record CadastrarAtualizarEnderecoOutput
    {
        public Models.Endereco? Endereco { get; set; }
    }
}
