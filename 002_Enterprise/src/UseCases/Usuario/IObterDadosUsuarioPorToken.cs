/*
 * Resolves user data from a token string. It receives IObterDadosUsuario, which loads user data by
 * oid.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Usuario.ObterDadosUsuarioPorToken;

namespace Enterprise.UseCases.Usuario;

public interface IObterDadosUsuarioPorToken 
{
    public ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> Executar(string tokenUsuario, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario);
}
