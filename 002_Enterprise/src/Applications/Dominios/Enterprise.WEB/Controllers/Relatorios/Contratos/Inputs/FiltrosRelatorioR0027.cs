/*
 * Reuses FiltrosPedidosDeVenda as is; R0028 shares this same inherited shape.
 */
using Enterprise.Datasets.Venda.PedidosDeVenda;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public record FiltrosRelatorioR0027 : FiltrosPedidosDeVenda
    {
    }
}
