/*
 * Response record that wraps the listed coupons as CupomDescontoListarOutput items.
 */
using Enterprise.UseCases.CupomDesconto.Contratos;

namespace Enterprise.UseCases.CupomDesconto;

public record ListarCuponsDescontoPorCpfCnpjOutput
{
    public List<CupomDescontoListarOutput> Cupons { get; set; }
}
