/*
 * Mutable data holder with Id, Codigo, Nome, a boolean Principal and a nullable CodigoCatalogo.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class CategoriaECommerceOutput
    {
        public int Id { get; set; }

        public int Codigo { get; set; }

        public string Nome { get; set; }

        public bool Principal { get; set; }

        public int? CodigoCatalogo { get; set; }
    }
}
