/*
 * Catalog characteristic with Id, string code and name.
 */
namespace Enterprise.Models
{
    public class CaracteristicaECommerceCatalogo : BaseTabela
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
