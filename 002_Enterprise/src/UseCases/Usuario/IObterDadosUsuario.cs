/*
 * Fetches user data by an optional oid and returns ObterDadosUsuarioOutput through the database
 * context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Usuario.ObterDadosUsuario;

namespace Enterprise.UseCases.Usuario;

public interface IObterDadosUsuario
{
    public ResultadoOperacao<ObterDadosUsuarioOutput> Executar(int? oidUsuario, EnterpriseDBContext dbContext);
}
