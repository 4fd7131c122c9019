/*
 * Output record carrying one CaracteristicaECommerceProdutoOutput as the operation's result.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce;
public record CadastrarAtualizarCaracteristicaECommerceOutput
{
    public CaracteristicaECommerceProdutoOutput CaracteristicaECommerce { get; set; }
}
