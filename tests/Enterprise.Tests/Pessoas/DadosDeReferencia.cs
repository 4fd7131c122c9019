using Microsoft.EntityFrameworkCore;
using Enterprise.Services;
using Enterprise.Web;

namespace Enterprise.Tests.Pessoas;

/// <summary>Linhas de cadastro básico que os casos de uso esperam encontrar no banco.</summary>
public static class DadosDeReferencia
{
    /// <summary>
    /// O contexto como o Startup o registra: ObterDBContext + o acessor do usuário logado (aqui, o usuário 1).
    /// A conexão fica aberta sem checagem de chaves estrangeiras: o banco novo não tem as linhas de sistema
    /// (classes, escopo 7, usuários) que as colunas de auditoria de todo Item apontam.
    /// </summary>
    public static EnterpriseDBContext NovoContexto(int oidUsuario = 1)
    {
        var db = new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = oidUsuario }));
        db.Database.OpenConnection();
        db.Database.ExecuteSqlRaw("PRAGMA foreign_keys = OFF;");
        return db;
    }

    /// <summary>
    /// Saves at once, so the row can be read by any later context on the same database.
    /// </summary>
    public static void CriarCidade(EnterpriseDBContext db, int oid, string nome)
    {
        db.Cidades.Add(new Cidade { Oid = oid, Nome = nome, Codigo = "", Observacao = "", EscopoOid = 7 });
        db.SaveChanges();
    }

    public static void CriarPessoaFisica(EnterpriseDBContext db, int oid, string nome, string cpf)
    {
        var pessoa = new PessoaFisica { Oid = oid, Nome = nome, Codigo = "", Observacao = "", RazaoSocial = "", Identificador = cpf, EscopoOid = 7 };
        db.Add(pessoa);
        db.SaveChanges();
    }
}
