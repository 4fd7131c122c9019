using Enterprise.Services;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// Linhas gravadas pelos testes no SQLite: usuário, aplicativo, sessões e token, como o login as deixaria.
/// </summary>
internal static class DadosDeTeste
{
    /// <summary>
    /// Contexto como o programa o obtém, com um usuário logado (os cadastros do tipo Item exigem um ao gravar).
    /// </summary>
    public static EnterpriseDBContext Contexto() =>
        new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 1, Logado = true }));

    /// <summary>
    /// The name is uppercased and both parts lose trailing spaces before encryption. For example,
    /// "maria " + "segredo " becomes "MARIAsegredo".
    /// </summary>
    public static Usuario GravarUsuario(EnterpriseDBContext db, int oid, string nome, string senha)
    {
        var usuario = new Usuario
        {
            Oid = oid,
            Nome = nome,
            // A senha é guardada como o login a compara (Criptografia, tipo USUARIO)
            Senha = Criptografia.Criptografar(nome.ToUpper().TrimEnd() + senha.TrimEnd(), Constantes.TipoCriptografia.USUARIO)
        };
        db.Usuarios.Add(usuario);
        // Saved at once, so the row is committed before a server or another context reads it.
        db.SaveChanges();
        return usuario;
    }

    /// <summary>
    /// The hash is stored exactly as given, so tests send the same string as the Authorization
    /// header. A null expiracao is allowed.
    /// </summary>
    public static TokenUsuario GravarToken(EnterpriseDBContext db, int codigo, int oidUsuario, string hash, int oidSessaoAplicativo, DateTime? expiracao)
    {
        var token = new TokenUsuario
        {
            Codigo = codigo,
            CodigoUsuario = oidUsuario,
            Hash = hash,
            Ip = "127.0.0.1",
            Expiracao = expiracao,
            SessaoAplicativo = oidSessaoAplicativo
        };
        db.TokenUsuario.Add(token);
        db.SaveChanges();
        return token;
    }
}
