/*
 * Property treatment operations numbered 0 to 4; Adicionar is the default value.
 */
namespace Enterprise
{
    public enum TipoTratamentoPropriedade
    {
        Adicionar=0,
        Remover=1,
        Alterar=2,
        Concatenar=3,
        Substituir = 4
    }
}
