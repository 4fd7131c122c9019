/*
 * Immutable positional record that groups order, route, product, branch, delivery-date, weight and
 * freight-type values.
 */
namespace Enterprise.UseCases.DesdobrarItemPedido;
public record ObjetoCapacidadeComprometidaCarga(int numeroPedido, string codigoRoteiro, string CodigoProduto,
    string codigoFilial, string codigoFilialRetirada, DateTime? DataPrevisaoEntrega, int Liberado, decimal Peso,
    int IdTipoFrete);
