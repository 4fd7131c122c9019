
/*
 * Same six member names, in the same order, as SituacaoPrevisao but with different integers, so a
 * direct cast between the two mismatches.
 */
namespace Enterprise
{
    public enum StatusSituacaoPrevisao
    {
        Previsto = 24172,
        
        Consolidado = 24177,
        
        Confirmado = 24182,
        
        Liberado = 24187,
        
        PendentePrevisto = 28743,
        
        PendenteConfirmado = 28744
    }
}
