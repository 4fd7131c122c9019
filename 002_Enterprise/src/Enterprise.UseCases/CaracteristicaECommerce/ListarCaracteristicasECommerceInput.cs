/*
 * Optional filters for the listing; a null or non-positive numeric value leaves its filter
 * unapplied.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce;

public record ListarCaracteristicasECommerceInput
{
    public int? OidPlataforma { get; set; }
    public int? Id { get; set; }
    public int? Codigo { get; set; }
    public string Nome { get; set; }
}
