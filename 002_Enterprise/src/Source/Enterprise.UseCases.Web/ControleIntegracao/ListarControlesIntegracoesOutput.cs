/*
 * Wraps a paged list of integration control entries for listing.
 */
using Enterprise.DB.Utils;

namespace Enterprise.UseCases.ControleIntegracao
{
    public record ListarControlesIntegracoesOutput
    {
        public PagedResult<ControlesIntegracoesOutput> ControlesIntegracao { get; set; }
    }
}
