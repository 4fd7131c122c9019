/*
 * Builds the UsuarioLogado for a user, keeps the active branch and company only if that branch is
 * authorized, and installs the result on the database context. The authorized branches come from
 * ListarFiliaisAutorizadasPorUsuario. A requested branch that is zero or missing from that list is
 * replaced by the branch flagged Padrao.
 */
using System.Linq;
using Enterprise.DB;
using Enterprise.Services;
using Enterprise.UseCases.Filial;
using Enterprise.Web;

namespace Enterprise.UseCases.Seguranca;

public class GerarUsuarioLogado
{
    public UsuarioLogado Executar(int oidUsuario,EnterpriseDBContext dbContext,int oidFilial = 0, int oidEmpresa = 0)
    {
        var listarFiliaisAutorizadasPorUsuario = new ListarFiliaisAutorizadasPorUsuario();

        var filiais = listarFiliaisAutorizadasPorUsuario.Executar(oidUsuario, dbContext, 0);

        var usuarioLogado = new UsuarioLogado
        {
            OidUsuario = oidUsuario,
            OidFilial = oidFilial,
            OidEmpresa = oidEmpresa,
            FiliaisAutorizadas = filiais.RBang().Filiais
        };
        
        // Example: with oidFilial 5 absent from the list, both fields take the Padrao branch's Oid
        // and EmpresaOid. With no Padrao branch, both become null, and the passed oidEmpresa is
        // discarded too.
        if (usuarioLogado.OidFilial == 0 ||
            !usuarioLogado.FiliaisAutorizadas.Any(x => x.Oid == usuarioLogado.OidFilial))
        {
            usuarioLogado.OidFilial = usuarioLogado.FiliaisAutorizadas.Where(x => x.Padrao)
                .FirstOrDefault()?.Oid;
            
            usuarioLogado.OidEmpresa = usuarioLogado.FiliaisAutorizadas.Where(x => x.Padrao)
                .FirstOrDefault()?.EmpresaOid;
        }

        // The resolved user is attached to dbContext through a fixed accessor before being
        // returned.
        dbContext.SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(usuarioLogado));

        return usuarioLogado;
    }
}
