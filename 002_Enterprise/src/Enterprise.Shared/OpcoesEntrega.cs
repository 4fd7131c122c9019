/*
 * Two enum options, each tagged by a StringValue attribute with a Description and one-letter
 * Value.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum OpcoesEntrega
    {
        [StringValue(Description = "Imediato", Value = "I")]
        Imediato,
        [StringValue(Description = "Posterior", Value = "P")]
        Posterior
    }
}
