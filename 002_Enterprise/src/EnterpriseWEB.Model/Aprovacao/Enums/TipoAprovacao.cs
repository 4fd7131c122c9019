
/*
 * Approval kinds: PEDIDO is 0, which is also default(TipoAprovacao).
 */
namespace Enterprise
{
    public enum TipoAprovacao
    {
        PEDIDO = 0,
        LIMITE_CREDITO = 1,
    }
}
