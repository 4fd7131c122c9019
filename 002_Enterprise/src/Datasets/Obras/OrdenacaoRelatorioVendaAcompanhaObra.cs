/*
 * Six report sort orders numbered 1 to 6, each with a System.ComponentModel Description equal to
 * its member name, so reading the attribute yields the same words.
 */
using System.ComponentModel;

namespace Enterprise.Datasets.Obras
{
    public enum OrdenacaoRelatorioVendaAcompanhaObra
    {
        [Description("Pedido")]
        Pedido = 1,

        [Description("Filial")]
        Filial = 2,

        [Description("Vendedor")]
        Vendedor = 3,

        [Description("Cliente")]
        Cliente = 4,

        [Description("Data")]
        Data = 5,

        [Description("Obra")]
        Obra = 6
    }
}
