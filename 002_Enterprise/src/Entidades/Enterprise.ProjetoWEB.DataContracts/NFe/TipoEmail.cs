/*
 * Two implicit zero-based enums; ORCAMENTO is 0 in both and is their only shared member.
 */
namespace Enterprise
{
    public enum TipoEmail
    {
        ORCAMENTO,
        PEDIDO_COMPRA,
        BOLETO,
        RELATORIO,
        MENSAGERIA
    }

    public enum TipoMensagem
    {
        ORCAMENTO
    }
}
