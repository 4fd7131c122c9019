/*
 * Listing result whose public field holds the mapped characteristics, ordered by Id.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce;

public class ListarCaracteristicasECommerceOutput
{
    public List<CaracteristicaECommerceOutput> CaracteristicasECommerce;
}
