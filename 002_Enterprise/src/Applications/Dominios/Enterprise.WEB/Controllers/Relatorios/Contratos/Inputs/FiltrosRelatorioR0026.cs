/*
 * Inherits every filter property from the nested FiltrosPedidosCompras record unchanged.
 */
using Enterprise.Datasets.Compras.PedidosCompras;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public record FiltrosRelatorioR0026 : PedidosComprasDataSet.FiltrosPedidosCompras
    {
    }
}
