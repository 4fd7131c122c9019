/*
 * Two transport kinds pinned to the fixed integers 37679 and 37680.
 */
namespace Enterprise
{
    public enum TipoTransporte
    {
        Proprio = 37679,
        Terceirizado = 37680
    }
}
