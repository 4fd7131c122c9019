/*
 * Contract taking the context and an IAlterarChaveUnica, and returning
 * ObterNovoNumeroOrdem.Output.
 */
namespace Enterprise.DB.Utils
{
    public interface IObterNovoNumeroOrdem
    {
        ResultadoOperacao<ObterNovoNumeroOrdem.Output> Executar(EnterpriseDBContext dbContext, IAlterarChaveUnica alterarChaveUnica);
    }
}
