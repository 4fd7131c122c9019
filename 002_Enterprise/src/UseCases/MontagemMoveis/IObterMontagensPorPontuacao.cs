/*
 * Lists assemblies by score. It takes the database context plus an IObterDadosUsuario, which
 * fetches user data by oid.
 */
using Enterprise.DB;
using Enterprise.UseCases.Usuario;
using static Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterMontagensPorPontuacao
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDadosUsuario obterDadosUsuario);
}
