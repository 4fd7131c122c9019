/*
 * Lists the invoices on a delivery route, returning ListarNotasRotaEntrega.Output read through the
 * given database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Expedicao.ListarNotasRotaEntrega;

namespace Enterprise.UseCases.Expedicao;

public interface IListarNotasRotaEntrega
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
