/*
 * Record with the same four fields as CaracteristicaECommerceOutput, nested inside
 * CadastrarAtualizarCaracteristicaECommerceOutput.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce;

public record CaracteristicaECommerceProdutoOutput
{
    public int OidPlataforma { get; set; }
    public int Id { get; set; }
    public string Nome { get; set; }
    public int Codigo { get; set; }
}
