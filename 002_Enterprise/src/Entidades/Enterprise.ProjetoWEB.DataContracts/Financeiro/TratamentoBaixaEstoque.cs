/*
 * Stock write-off handling modes pinned to four fixed, non-sequential integers.
 */
namespace Enterprise
{
    public enum TratamentoBaixaEstoque
    {
        Bloqueia = 17729,
        ApenasAvisa = 17734,
        NaoBloqueia = 17739,
        NaoReserva = 40619
    }
}
