/*
 * System versions pinned to four fixed, non-sequential integers.
 */
namespace Enterprise
{
    public enum VersaoSistemaOid
    {
        CALDARO = 38476,
        Eletro = 38477,
        TormeLin = 39114,
        Minevel = 39168
    }
}
