/*
 * Immutable positional record that pairs a nullable IdFreteEspecial with a required IdTipoFrete.
 */
namespace Enterprise.UseCases.DesdobrarItemPedido;
public record ObjetoParaListadeItemPedidoComplemento(int? IdFreteEspecial, int IdTipoFrete);
