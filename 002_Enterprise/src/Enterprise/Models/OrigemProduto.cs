/*
 * Product origin lookup: string CodigoOrigem and its Descricao.
 */
namespace Enterprise.Models
{
    public class OrigemProduto
    {
        public string CodigoOrigem { get; set; }
        public string Descricao { get; set; }
    }
}
