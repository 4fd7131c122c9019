/*
 * E-commerce characteristic per platform with code and name, optionally linked to a catalog
 * characteristic through CaracteristicaCatalogoId and CaracteristicaCatologo.
 */
namespace Enterprise.Models
{
    public class CaracteristicaECommerce : BaseTabela
    {
        public int Id { get; set; }
        public int PlataformaECommerceOid { get; set; }
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public int? CaracteristicaCatalogoId { get; set; }
        public CaracteristicaECommerceCatalogo CaracteristicaCatologo { get; set; }
    }
}
