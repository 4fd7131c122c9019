/*
 * Flat record for one characteristic, filled per entity by the listing's output mapping.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce;
public record CaracteristicaECommerceOutput
{
    public int OidPlataforma { get; set; }
    public int Id { get; set; }
    public string Nome { get; set; }
    public int Codigo { get; set; }
}
