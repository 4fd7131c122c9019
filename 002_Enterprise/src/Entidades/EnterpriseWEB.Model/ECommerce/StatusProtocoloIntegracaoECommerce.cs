/*
 * Protocol states implicitly 0 to 2; PENDENTE is the default value.
 */
namespace Enterprise
{
    public enum StatusProtocoloIntegracaoECommerce
    {
        PENDENTE,
        FINALIZADO,
        FALHA
    }
}
