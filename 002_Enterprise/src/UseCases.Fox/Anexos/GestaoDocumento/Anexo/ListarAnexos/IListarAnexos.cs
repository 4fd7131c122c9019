/*
 * Contract returning ListarAnexos.Output in ResultadoOperacao from an Input and the context.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Anexo
{
    public interface IListarAnexos
    {
        ResultadoOperacao<ListarAnexos.Output> Executar(ListarAnexos.Input input, EnterpriseDBContext dbContext);
    }
}
