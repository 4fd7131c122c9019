/*
 * Seller kinds with explicit values 1 and 2; zero, the default, matches no member.
 */
namespace Enterprise
{
    public enum TipoVendedor
    {
        Vendedor = 1,
        Representante = 2,
    }
}
