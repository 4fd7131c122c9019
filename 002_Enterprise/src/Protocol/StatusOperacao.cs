
/*
 * Operation status: SUCESSO is 0 and the default, ERRO is 1.
 */
namespace Enterprise
{
    public enum StatusOperacao
    {
        SUCESSO = 0,
        ERRO = 1,
    }
}
