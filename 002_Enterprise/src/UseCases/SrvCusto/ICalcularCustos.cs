/*
 * Calculates costs from CalcularCustosInput. The database context is optional and defaults to
 * null.
 */
using Enterprise.DB;
using static Enterprise.UseCases.SrvCusto.CalcularCustos;

namespace Enterprise.UseCases.SrvCusto;

public interface ICalcularCustos
{
    ResultadoOperacao<CalcularCustosOutput> Executar(CalcularCustosInput dados, EnterpriseDBContext? dbContext = null);
}
