/*
 * Application names, each pinned to an explicit numeric identifier rather than a sequence.
 */
#region


#endregion

namespace Enterprise;
public enum AplicativoGalraro
{
    Sicap = 1063,
    Enterprise = 1884,
    TradeOrca_OrcWeb = 15892,
    CRM = 20090,
    TorreControle = 37380,
    API = 38911,
    CheckoutMovel = 39532,
    Coletor = 40635
}
