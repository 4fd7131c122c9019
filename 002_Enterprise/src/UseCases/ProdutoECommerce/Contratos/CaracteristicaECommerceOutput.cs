/*
 * Data holder adding a CorrespondenteNoCatalogo string to an Id and Nome pair.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class CaracteristicaECommerceOutput
    {
        public int Id { get; set; }

        public string Nome { get; set; }

        public string CorrespondenteNoCatalogo { get; set; }
    }
}
