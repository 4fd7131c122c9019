/*
 * Entity on BaseTabelaMasterEn linking two required integer keys, ContaOid and AtoFinanceiroOid.
 */
namespace Enterprise.Models
{
    public class AcaoFinanceira : BaseTabelaMasterEn
    {
        public int ContaOid { get; set; }
        public int AtoFinanceiroOid { get; set; }
    }
}
