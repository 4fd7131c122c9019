/*
 * Production order with Id, NumeroPedido, a situation oid and CodigoProduto.
 */
namespace Enterprise.Models
{
    public class OrdemProducao
    {
        public int Id { get; set; }
        public int NumeroPedido { get; set; }
        public int OidSituacao { get; set; }
        public string CodigoProduto { get; set; }
    }
}
