/*
 * Contract returning BuscarCiap.Output wrapped in ResultadoOperacao, given an Input and the
 * context.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.AtivoFixo
{
    public interface IBuscarCiap
    {
        ResultadoOperacao<BuscarCiap.Output> Executar(BuscarCiap.Input input, EnterpriseDBContext dbContext);
    }
}
