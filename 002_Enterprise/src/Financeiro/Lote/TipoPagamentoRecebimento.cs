/*
 * Payment and receipt types; unlike the PAGAR pair, RECEBER_Principal (2977) is above
 * RECEBER_Credito (2976).
 */
namespace Enterprise
{
    public enum TipoPagamentoRecebimento
    {
        PAGAR_Principal = 2385,
        PAGAR_Credito = 2386,

        RECEBER_Principal = 2977,
        RECEBER_Credito = 2976
    }
}
