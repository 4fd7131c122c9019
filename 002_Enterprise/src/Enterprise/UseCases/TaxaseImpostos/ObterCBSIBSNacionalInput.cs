/*
 * Carries the row ID to look up. Zero or negative values fail validation.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ObterCBSIBS_NacionalInput
    {
        public int Id { get; set; }
    }
}
