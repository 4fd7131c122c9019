/*
 * Work-sale filter choices 1 to 3 with Description labels; zero matches no member.
 */
using System.ComponentModel;

namespace Enterprise.Datasets.Obras
{
    public enum OpcoesSituacaoVendaObra
    {
        [Description("Todos")]
        Todos = 1,

        [Description("Somente venda sem obra")]
        SomenteSemObra = 2,

        [Description("Somente venda com obra")]
        SomenteComObra = 3
    }
}
