/*
 * Order origin applications; both values equal the matching AplicativoGalraro identifiers.
 */
#region


#endregion

namespace Enterprise;

public enum AplicativoOrigemPedido
{
    API = 38911,
    TradeOrca_OrcWeb = 15892
}
