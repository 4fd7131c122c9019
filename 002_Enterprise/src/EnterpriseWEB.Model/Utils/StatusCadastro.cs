/*
 * Three registration states, implicitly 0 to 2, so COMPLETO is the default value.
 */
namespace Enterprise
{
    public enum StatusCadastro
    {
        COMPLETO,
        INCOMPLETO,
        COM_ERRO,
    }
}
