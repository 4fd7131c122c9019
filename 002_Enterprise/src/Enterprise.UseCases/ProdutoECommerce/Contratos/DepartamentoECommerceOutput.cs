/*
 * Mutable data holder exposing Id, Codigo and Nome, with no behaviour or validation.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class DepartamentoECommerceOutput
    {
        public int Id { get; set; }

        public int Codigo { get; set; }

        public string Nome { get; set; }
    };
}
