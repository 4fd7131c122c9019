/*
 * Wraps one coupon entity; the type is fully qualified because CupomDesconto here names a
 * namespace.
 */
namespace Enterprise.UseCases.CupomDesconto.Contratos
{
    public record CupomDescontoOutput
    {
        public Enterprise.Models.CupomDesconto Cupom { get; set; }
    }
}
