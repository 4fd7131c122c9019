/*
 * Returns the saved TipoImovel entity itself, not a projection.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.TipoImovel
{
    public record CadastrarAtualizarTipoImovelOutput
    {
        public Models.TipoImovel TipoImovel { get; set; }
    }
}
