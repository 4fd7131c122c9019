/*
 * Delivery shifts whose integers 0 and 1 equal their StringValue Value codes.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum TurnosEntrega
    {
        [StringValue(Description = "Manhã", Value = "0")]
        Manhã = 0,
        [StringValue(Description = "Tarde", Value = "1")]
        Tarde = 1
    }
}
