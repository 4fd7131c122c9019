/*
 * Mutable data holder with Id, Codigo, Nome and a CodigoCatalogo that stays null unless assigned.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class MarcaECommerceOutput
    {
        public int Id { get; set; }

        public int Codigo { get; set; }

        public string Nome { get; set; }

        public int? CodigoCatalogo { get; set; }
    };
}
