/*
 * Two cash-account kinds, 1 and 2; zero, the default, is unnamed.
 */
namespace Enterprise
{
    public enum TipoDeCaixaBancaria
    {
        ContaCorrente = 1,
        Caixa = 2
    }
}
