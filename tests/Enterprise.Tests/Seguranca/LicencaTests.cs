/*
 * Checks the session-limit rule of ValidarLicencaDeUso and the refusals in FazerLoginUsuario's
 * validations against SQLite rows the tests write. GravarAplicativoESessoes stores one application
 * with oid OidTrade and one open session per station name. Tests then either call Executar with a
 * fresh context and transaction, or call _ExecutarValidacoes directly on the same context. The
 * stored key never matches, so no case reaches a successful login.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// Limite de sessões (ValidarLicencaDeUso, Aplicativo.LimiteDeSessoes) e as regras do login que guardam a licença.
/// Nenhuma chave de licença é gerada: o aplicativo gravado pelo teste tem chave que não confere.
/// </summary>
[Collection("ambiente")]
public class LicencaTests
{
    /// <summary>
    /// Application oid shared by the helper, the calls and the InlineData cases.
    /// </summary>
    private const int OidTrade = 15892;

    /// <summary>
    /// Session oids count up from 3001. Each session's SessaoAplicativo gets that oid plus 1000,
    /// user 1001 and application OidTrade. For example, stations EST1 and EST2 give sessions 3001
    /// and 3002 with application sessions 4001 and 4002. The limit is a nullable double, as on
    /// Aplicativo.
    /// </summary>
    private static void GravarAplicativoESessoes(EnterpriseDBContext db, double? limite, params string[] estacoesEmUso)
    {
        db.Aplicativos.Add(new Aplicativo
        {
            Oid = OidTrade, Nome = "TRADE", Licenciado = "LOJA TESTE", LimiteDeSessoes = limite,
            Validade = DateTime.Now.AddDays(30), Chave = "chave-gravada-pelo-teste"
        });
        int oid = 3000;
        foreach (var estacao in estacoesEmUso)
        {
            oid++;
            db.SessoesDeUso.Add(new SessaoDeUso
            {
                Oid = oid, Situacao = SituacaoSessaoDeUsoEnum.EM_USO, Inicio = DateTime.Now,
                SessoesAplicativo = new List<SessaoAplicativo> { new() { Oid = oid + 1000, OidAplicativo = OidTrade, OidUsuario = 1001, Estacao = estacao, Executavel = "X", Inicio = DateTime.Now } }
            });
        }
        // One SaveChanges writes the application together with all sessions.
        db.SaveChanges();
    }

    [Fact]
    public void ValidarLicencaDeUso_LimiteDeUmaSessaoJaOcupado_RecusaUmaSessaoEmOutraEstacao()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using (var db = DadosDeTeste.Contexto())
            GravarAplicativoESessoes(db, 1, "EST1");

        // A second context, separate from the one that wrote, so the use case reads the committed
        // rows.
        using var contexto = new ObterDBContext().Obter();
        // EST2 asks for a session while EST1 already holds the only slot.
        var resultado = new ValidarLicencaDeUso().Executar(
            new() { OidAplicativo = OidTrade, NomeEstacao = "EST2" }, contexto, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("Número máximo de usuários atingido.", resultado.Erro.Mensagem);
        // On refusal no result object is returned.
        Assert.Null(resultado.Resultado);
    }

    /// <summary>
    /// The expected values show that a station already holding an open session is accepted even
    /// with a limit of 0 or 1. The API application oid is accepted with the slot taken by another
    /// station.
    /// </summary>
    [Theory]
    // Abaixo do limite: aceita
    [InlineData(2, "EST2", OidTrade)]
    // No limite: estação que já tem sessão aberta continua (a nova estação recusada está no teste acima)
    [InlineData(1, "EST1", OidTrade)]
    [InlineData(0, "EST1", OidTrade)]
    // Chamadas da API não usam licença de sessão
    [InlineData(1, "EST2", Constantes.AplicativosEnterprise.API)]
    public void ValidarLicencaDeUso_RegraDoLimiteDeSessoes(double limite, string estacao, int oidAplicativo)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeTeste.Contexto();
        GravarAplicativoESessoes(db, limite, "EST1");

        // Runs only the validations, with no transaction; Mensagem becomes the assertion's failure
        // text.
        var resultado = new ValidarLicencaDeUso()._ExecutarValidacoes(new() { OidAplicativo = oidAplicativo, NomeEstacao = estacao }, db);

        Assert.True(resultado.DadosValidos, resultado.Mensagem);
    }

    [Fact]
    public void ValidarLicencaDeUso_SessoesEncerradasNaoContamNoLimite()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeTeste.Contexto();
        GravarAplicativoESessoes(db, 1, "EST1");
        // Marking the only session ended and NAO_LICENCIADO frees the slot, so EST2 passes with a
        // limit of 1.
        var sessao = db.SessoesDeUso.Single();
        sessao.Termino = DateTime.Now;
        sessao.Situacao = SituacaoSessaoDeUsoEnum.NAO_LICENCIADO;
        db.SaveChanges();

        Assert.True(new ValidarLicencaDeUso()._ExecutarValidacoes(new() { OidAplicativo = OidTrade, NomeEstacao = "EST2" }, db).DadosValidos);
    }

    /// <summary>
    /// Cases in order: empty name, empty password, unknown user, wrong password, no application
    /// row, and validity that ended yesterday. The stored user is always MARIA with password
    /// "segredo".
    /// </summary>
    [Theory]
    [InlineData("", "segredo", true, 30, "Nome do usuário não foi informado.")]
    [InlineData("MARIA", "", true, 30, "Senha do usuário não foi informada.")]
    [InlineData("JOAO", "segredo", true, 30, "Usuário ou senha inválidos.")]
    [InlineData("MARIA", "errada", true, 30, "Usuário ou senha inválidos.")]
    [InlineData("MARIA", "segredo", false, 30, "Aplicativo sem autorização de uso.")]
    [InlineData("MARIA", "segredo", true, -1, "Validade do aplicativo está vencida.")]
    public void FazerLogin_RegrasDoUsuarioEDaLicenca(string usuario, string senha, bool comAplicativo, int diasDeValidade, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeTeste.Contexto();
        DadosDeTeste.GravarUsuario(db, 1001, "MARIA", "segredo");
        // Leaving the application row out produces the "no authorization" refusal.
        if (comAplicativo)
        {
            // Validity is counted from now, so -1 days gives a date in the past.
            db.Aplicativos.Add(new Aplicativo
            {
                Oid = OidTrade, Nome = "TRADE", Licenciado = "LOJA TESTE", LimiteDeSessoes = 5,
                Validade = DateTime.Now.AddDays(diasDeValidade), Chave = "chave-gravada-pelo-teste"
            });
            db.SaveChanges();
        }

        var resultado = new FazerLoginUsuario()._ExecutarValidacoes(new() { Usuario = usuario, Senha = senha, OidAplicativo = OidTrade }, db);

        Assert.False(resultado.DadosValidos);
        // Equal, not Contains: the message must match exactly.
        Assert.Equal(mensagem, resultado.Mensagem);
    }
}
