/*
 * Sign with the integer values -1 and 1, for negative and positive.
 */
namespace Enterprise
{
    public enum Sinal : int
    {
        Negativo = -1,
        Positivo = 1
    }
}
