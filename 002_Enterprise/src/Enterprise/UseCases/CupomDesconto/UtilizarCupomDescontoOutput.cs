/*
 * Holds only the IdCupomDescontoControle value returned for a coupon use.
 */
namespace Enterprise.UseCases.CupomDesconto
{
    public record UtilizarCupomDescontoOutput
    {
        public int IdCupomDescontoControle { get; set; }
    }
}
