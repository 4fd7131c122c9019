/*
 * Validates a user token and answers with a bool. It also receives IObterDadosUsuario as a
 * parameter.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Usuario.ValidarToken;

namespace Enterprise.UseCases.Usuario;

public interface IValidarToken
{
    public ResultadoOperacao<bool> Executar(string tokenUsuario, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario);
}
