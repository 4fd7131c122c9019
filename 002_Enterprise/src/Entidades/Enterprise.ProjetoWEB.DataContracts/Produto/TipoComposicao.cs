/*
 * Composition by percentage or by value, fixed at 23045 and 23050.
 */
namespace Enterprise
{
    public enum TipoComposicao
    {
        PorPercentual = 23045,
        PorValor = 23050
    }
}
