/*
 * Minimal data holder with only an Id and a Nome.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class CaracteristicaECommerceCatalogoOutput
    {
        public int Id { get; set; }

        public string Nome { get; set; }
    }
}
