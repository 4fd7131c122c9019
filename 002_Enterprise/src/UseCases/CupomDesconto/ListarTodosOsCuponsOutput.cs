/*
 * Response record that holds one page of CupomDesconto entities in a PagedResult.
 */
using Enterprise.DB.Utils;
using Enterprise.Models;

namespace Enterprise.UseCases.CupomDesconto;

public record ListarTodosOsCuponsOutput
{
    public PagedResult<Models.CupomDesconto> Cupons { get; set; }
}
