/*
 * Object lifecycle states numbered 0 to 5 by position, so reordering the members changes their
 * values.
 */
namespace Enterprise
{
    public enum EstadoObjeto
    {
        Buscado,
        RecemCriado,
        Alterado,
        Excluido,
        EmCriacao,
        Morto
    }
}
