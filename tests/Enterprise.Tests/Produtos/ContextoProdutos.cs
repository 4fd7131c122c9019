using Enterprise.Web;

namespace Enterprise.Tests.Produtos;

/// <summary>
/// Contexto do SQLite com o usuário logado que a API daria (os cadastros gravam auditoria com ele).
/// </summary>
internal static class ContextoProdutos
{
    public static EnterpriseDBContext Novo()
    {
        // Resets the SQLite database on every call. Call it once per test, before writing any
        // rows.
        AmbienteDeTeste.NovoBancoSqlite();
        return new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new Enterprise.Services.UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 10, Nome = "TESTE", Logado = true, OidEmpresa = 100, OidFilial = 101 }));
    }
}
