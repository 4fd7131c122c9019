/*
 * Mirrors VersaoSistemaOid member for member, so a cast between the two keeps the name.
 */
namespace Enterprise
{
    public enum VersaoSistemaParametro
    {
        CALDARO = 38476,
        Eletro = 38477,
        TormeLin = 39114,
        Minevel = 39168
    }
}
