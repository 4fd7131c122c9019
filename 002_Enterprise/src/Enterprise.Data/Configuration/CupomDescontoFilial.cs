/*
 * Ties a discount coupon, by IdCupomDesconto, to a single branch code.
 */
namespace Enterprise.Models
{
    public class CupomDescontoFilial
    {
        public int Id { get; set; }
        public int IdCupomDesconto { get; set; }
        public string CodigoFilial { get; set; }
        public CupomDesconto CupomDesconto { get; set; }
    }
}
