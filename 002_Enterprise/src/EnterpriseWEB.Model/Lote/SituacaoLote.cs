/*
 * Lot states whose integers 0 and 1 equal their StringValue codes; Liberado is the default value.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum SituacaoLote
    {
        [StringValue("0", Description = "Liberado")]
        Liberado = 0,
        [StringValue("1", Description = "Bloqueado")]
        Bloqueado = 1,
    }
}
