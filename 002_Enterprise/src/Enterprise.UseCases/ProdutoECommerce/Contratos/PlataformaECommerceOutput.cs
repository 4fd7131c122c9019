/*
 * Data holder keyed by Oid, where a null IntegraProdutos means neither true nor false was set.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class PlataformaECommerceOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public bool? IntegraProdutos { get; set; }
    }
}
