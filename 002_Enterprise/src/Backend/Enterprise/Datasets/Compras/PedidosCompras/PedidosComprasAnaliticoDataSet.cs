/*
 * Registers report R001E through the Relatorio attribute. All loading logic stays in
 * PedidosComprasDataSet. This class only binds the FiltrosRelatorioR001E filter type to that base.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Compras.PedidosCompras;

/// <summary>
/// Pedidos de compras, modelo analítico (itens de cada pedido).
/// </summary>
[Relatorio("R001E")]
public class PedidosComprasAnaliticoDataSet : PedidosComprasDataSet
{
    /// <summary>
    /// Passes every argument unchanged to the base, including the report type value that picks the
    /// model.
    /// </summary>
    public PedidosComprasAnaliticoDataSet(
        EnterpriseDBContext dbContext,
        FiltrosRelatorioR001E filtros,
        ParametrosImutaveis parametrosImutaveis,
        EnumTipoDeRelatorioPedidosCompras tipoDeRelatorioPedidosCompras
    )
        : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorioPedidosCompras) { }
}
