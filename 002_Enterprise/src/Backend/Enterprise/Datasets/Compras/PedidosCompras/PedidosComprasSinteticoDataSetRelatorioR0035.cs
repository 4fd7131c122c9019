/*
 * Exposes the purchase orders dataset under report code R0026, adding no logic of its own to the
 * base dataset.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Compras.PedidosCompras;

[Relatorio("R0026")]
public class PedidosComprasSinteticoDataSet : PedidosComprasDataSet
{
    /// <summary>
    /// Hands every argument unchanged to the base constructor; its filter parameter type matches
    /// the R0026 code.
    /// </summary>
    public PedidosComprasSinteticoDataSet(
        EnterpriseDBContext dbContext,
        FiltrosRelatorioR0026 filtros,
        ParametrosImutaveis parametrosImutaveis,
        EnumTipoDeRelatorioPedidosCompras tipoDeRelatorioPedidosCompras
    )
        : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorioPedidosCompras) { }
}
