/*
 * Internal conditions numbered 0 to 3; nenhuma is the default zero.
 */
namespace Enterprise.Datasets.Logistica
{
    internal enum Condicao
    {
        nenhuma,
        RateioOutrasDespesas,
        TipoEntrEF,
        TipoEntrF
    }
}
