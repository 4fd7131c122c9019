/*
 * Contract returning AlterarChaveUnica.Output wrapped in ResultadoOperacao, built from an Input
 * and the context.
 */
namespace Enterprise.DB.Utils
{
    public interface IAlterarChaveUnica
    {
        ResultadoOperacao<AlterarChaveUnica.Output> Executar(AlterarChaveUnica.Input input, EnterpriseDBContext dbContext);
    }
}
