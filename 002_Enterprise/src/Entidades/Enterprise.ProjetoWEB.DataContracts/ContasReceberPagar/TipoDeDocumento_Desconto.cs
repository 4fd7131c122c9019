/*
 * Discount document kinds fixed to specific integers; this is not a flags enum, so
 * PISCOFINSCSLL_RETIDO (38069) is its own value, not PIS_RETIDO, COFINS_RETIDO and CSLL_RETIDO
 * combined.
 */
namespace Enterprise
{
    public enum TipoDeDocumento_Desconto
    {
        IR_Retido = 14699,
        ISS_FORNECEDDOR_RETIDO_CLIENTE = 16452,
        IR_FORNECEDDOR_RETIDO_CLIENTE = 20096,
        PIS_RETIDO = 27966,
        COFINS_RETIDO = 27967,
        CSLL_RETIDO = 27968,
        VPC = 30207,
        BONIFICACAO = 30208,
        EQUALIZACAO = 30209,
        TAXA_CARTAO = 36917,
        TAXA_ANTECIPACAO_CARTAO = 38027,
        PISCOFINSCSLL_RETIDO = 38069,
        ANTECIPACAO = 39987
    }
}
