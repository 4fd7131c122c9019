/*
 * Five account kinds with consecutive explicit integers from 1920 to 1924.
 */
namespace Enterprise
{
    public enum TipoContaContabil
    {
        Ativo = 1920,
        Passivo = 1921,
        Receita = 1922,
        Despesa = 1923,
        Resultado = 1924
    }
}
