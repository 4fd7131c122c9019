/*
 * Exercises application-session tracking: the ISessaoAplicativoConexaoTracker taken from a live
 * API host, the listing and zombie clean-up endpoints, removal validation, and the timeout setting
 * they require. Tests register connections by session oid and connection id, drop one, then sleep
 * past a one-second timeout so the dropped session counts as a zombie. One test builds the tracker
 * and use case directly to show the T-SQL token update failing on SQLite and the transaction being
 * undone. The timeout variable is set before each server starts.
 */
using System.Net;
using System.Net.Http.Json;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils.Licenciamento;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// Sessões de aplicativo: listar (listarSessoes), remover (removerSessaoAplicativo) e encerrar as zumbis
/// ([interno/]encerrarSessoesZumbis), pela API; o controle de conexões é o singleton que o hub alimenta.
/// </summary>
[Collection("ambiente")]
public class SessoesTests
{
    /// <summary>
    /// Parses the whole response body as a JSON object for property lookups.
    /// </summary>
    private static async Task<JObject> LerJson(HttpResponseMessage resposta) => JObject.Parse(await resposta.Content.ReadAsStringAsync());

    [Fact]
    public async Task ListarSessoes_SeparaAsConectadasDasQuePerderamAConexaoHaMaisQueOTimeout()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // One-second timeout, so the 1200 ms sleep below is enough to turn a dropped connection
        // into a zombie.
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", "1");

        using var servidor = new ServidorDeTeste();
        var tracker = servidor.Servicos.GetRequiredService<ISessaoAplicativoConexaoTracker>();
        // Session 2001 keeps connection "conexao-a"; session 2002 loses its only connection right
        // after it is added.
        tracker.AdicionarConexao(2001, "conexao-a");
        tracker.AdicionarConexao(2002, "conexao-b");
        tracker.RemoverConexaoPorConnectionId("conexao-b");
        Thread.Sleep(1200);

        var resposta = await servidor.Cliente.GetAsync("/api/Usuarios/listarSessoes");

        Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
        var dados = await LerJson(resposta);
        // 2001 is listed as active and 2002 as a zombie, one of each.
        Assert.Equal(1, (int)dados["quantidadeAtivas"]);
        Assert.Equal(2001, (int)dados["ativas"][0]["oidSessaoAplicativo"]);
        Assert.Equal(1, (int)dados["quantidadeZumbis"]);
        Assert.Equal(2002, (int)dados["zumbis"][0]["oidSessaoAplicativo"]);
    }

    [Fact]
    public async Task EncerrarSessoesZumbis_TiraDoControleAsZumbisEMantemAsConectadas()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", "1");

        using var servidor = new ServidorDeTeste();
        var tracker = servidor.Servicos.GetRequiredService<ISessaoAplicativoConexaoTracker>();
        tracker.AdicionarConexao(2001, "conexao-a");
        // Sessão que perdeu a conexão e já não tem SessaoAplicativo aberta na base
        tracker.AdicionarConexao(2002, "conexao-b");
        tracker.RemoverConexaoPorConnectionId("conexao-b");
        Thread.Sleep(1200);

        // POST with no body to the route without "interno"; the second pass below uses the
        // "interno" route.
        var resposta = await servidor.Cliente.PostAsync("/api/Usuarios/encerrarSessoesZumbis", null);

        Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
        var dados = await LerJson(resposta);
        // Only 2002 is handled, and it is reported as closed.
        Assert.Equal(1, (int)dados["quantidadeSessoes"]);
        Assert.Equal(2002, (int)dados["resultados"][0]["oidSessaoAplicativo"]);
        Assert.True((bool)dados["resultados"][0]["sessaoEncerrada"]);
        // With the same one-second timeout, no zombie is left in the tracker.
        Assert.Empty(tracker.ObterSessoesPossivelmenteZumbis(TimeSpan.FromSeconds(1)));
        // Only the still-connected session 2001 remains tracked.
        Assert.Equal(new List<int> { 2001 }, tracker.ObterTodasSessoes());

        // Segunda passada: nada mais a encerrar
        var segunda = await LerJson(await servidor.Cliente.PostAsync("/api/Usuarios/interno/encerrarSessoesZumbis", null));
        // An empty run still answers with a count of 0 and a fixed message.
        Assert.Equal(0, (int)segunda["quantidadeSessoes"]);
        Assert.Equal("Nenhuma sessão zumbi identificada para encerramento.", (string)segunda["mensagem"]);
    }

    [Fact]
    public void EncerrarSessoesZumbis_ZumbiAbertaNaBase_ExpiraOTokenEmTSqlQueOSqliteNaoExecuta_EDesfazTudo()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", "1");
        using (var db = DadosDeTeste.Contexto())
        {
            // Session 3001 holds application session 2002 with no Termino, so the clean-up finds
            // it still open in the database.
            db.SessoesDeUso.Add(new SessaoDeUso
            {
                Oid = 3001, Situacao = SituacaoSessaoDeUsoEnum.EM_USO, Inicio = DateTime.Now,
                SessoesAplicativo = new List<SessaoAplicativo> { new() { Oid = 2002, OidAplicativo = 15892, OidUsuario = 1001, Estacao = "EST1", Executavel = "X", Inicio = DateTime.Now } }
            });
            db.SaveChanges();
        }
        // Built directly rather than taken from a host, and handed to the use case as an argument.
        var tracker = new SessaoAplicativoConexaoTracker(1);
        tracker.AdicionarConexao(2002, "conexao-b");
        tracker.RemoverConexaoPorConnectionId("conexao-b");
        Thread.Sleep(1200);

        using var contexto = new ObterDBContext().Obter();
        var resultado = new EncerrarSessoesAplicativoZumbis().Executar(new(), contexto, new TransactionContext(), tracker);

        // UPDATE web.TokenUsuario ... DATEADD(DAY, -1, GETDATE()) só roda no SQL Server: a transação é desfeita
        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        using var depois = new ObterDBContext().Obter();
        // Termino is still null after the error, confirming the transaction was undone.
        Assert.Null(depois.SessoesAplicativo.Single(s => s.Oid == 2002).Termino);
    }

    [Fact]
    public async Task RemoverSessaoAplicativo_AplicativoInvalido_RecusaSemMexerNaSessao()
    {
        AmbienteDeTeste.NovoBancoSqlite();

        using var servidor = new ServidorDeTeste();
        var tracker = servidor.Servicos.GetRequiredService<ISessaoAplicativoConexaoTracker>();
        tracker.AdicionarConexao(2001, "conexao-a");

        // Application oid 5 is refused before anything touches the tracker.
        var resposta = await servidor.Cliente.PostAsJsonAsync("/api/Usuarios/removerSessaoAplicativo", new { oidAplicativo = 5, token = "abc" });

        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        Assert.Contains("OidAplicativo Inválido.", await resposta.Content.ReadAsStringAsync());
        // The tracked session 2001 is still there after the refusal.
        Assert.Equal(new List<int> { 2001 }, tracker.ObterTodasSessoes());
    }

    [Fact]
    public void RemoverSessaoAplicativo_OidAplicativoMaiorQueSete_PassaNaValidacao()
    {
        // A null context is passed, and the case still passes, so these checks complete without a
        // database.
        var resultado = new RemoverSessaoAplicativo()._ExecutarValidacoes(new() { OidAplicativo = 8, Token = "abc" }, null);

        Assert.True(resultado.DadosValidos);
    }

    /// <summary>
    /// Null, non-numeric and zero values are refused; 60 is accepted.
    /// </summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData("abc", false)]
    [InlineData("0", false)]
    [InlineData("60", true)]
    public void TimeoutDeSessao_ObrigatorioParaListarEncerrarZumbisEValidarToken(string valor, bool valido)
    {
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", valor);
        try
        {
            // All three use cases share this rule and are called with a null context.
            Assert.Equal(valido, new ListarSessoes()._ExecutarValidacoes(new(), null).DadosValidos);
            Assert.Equal(valido, new EncerrarSessoesAplicativoZumbis()._ExecutarValidacoes(new(), null).DadosValidos);
            var validarToken = new ValidarTokenLicenciamento()._ExecutarValidacoes(new() { Token = "abc" }, null);
            Assert.Equal(valido, validarToken.DadosValidos);
            // Only ValidarTokenLicenciamento's message is checked for the variable's name.
            if (!valido)
                Assert.Contains("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", validarToken.Mensagem);
        }
        finally
        {
            // Restores a valid 60 seconds so later tests in the collection do not inherit a bad
            // value.
            Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", "60");
        }
    }
}
