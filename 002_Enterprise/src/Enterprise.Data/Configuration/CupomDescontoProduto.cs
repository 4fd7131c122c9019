/*
 * Ties a discount coupon, by IdCupomDesconto, to a single product code, with a Produto reference.
 */
namespace Enterprise.Models
{
    public class CupomDescontoProduto
    {
        public int Id { get; set; }
        public int IdCupomDesconto { get; set; }
        public string CodigoProduto { get; set; }
        public CupomDesconto CupomDesconto { get; set; }
        public Produto Produto { get; set; }
    }
}
