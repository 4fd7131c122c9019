using Enterprise.Datasets.Compras.PedidosCompras;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    /// <summary>
    /// Filtros do relatório R001E (pedidos de compras analítico): os mesmos do sintético (R0026).
    /// </summary>
    public record FiltrosRelatorioR001E : PedidosComprasDataSet.FiltrosPedidosCompras
    {
    }
}
