/*
 * Drives the login and token endpoints through a live API host over SQLite. In ENTERPRISE mode, a
 * stored user with the right password reaches the licence check, which refuses and leaves no
 * session or token behind. A stored token returns its user's oid. The tests named Nenhum do not
 * set the variable and expect success with an empty body. validarToken is shown answering E0000,
 * since its query needs SQL Server.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// Login (POST /api/Usuarios/login) e dados pelo token (GET obterDadosPorToken, validarToken) em cada forma
/// que AUTENTICACAO_USUARIO escolhe, pela API como o --executarApi a liga.
/// </summary>
[Collection("ambiente")]
public class LoginETokenTests
{
    [Fact]
    public async Task LoginEnterprise_UsuarioGravadoComSenhaCerta_ChegaNaLicencaQueRecusaSemAbrirSessao()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable("AUTENTICACAO_USUARIO", "ENTERPRISE");
        using (var db = DadosDeTeste.Contexto())
        {
            DadosDeTeste.GravarUsuario(db, 1001, "MARIA", "segredo");
            // Null key on application 15892, the same oid the login looks for in these tests.
            db.Aplicativos.Add(new Aplicativo { Oid = 15892, Nome = "TRADE", Licenciado = "LOJA TESTE", LimiteDeSessoes = 5, Validade = DateTime.Now.AddDays(30), Chave = null });
            db.SaveChanges();
        }

        using var servidor = new ServidorDeTeste();
        // JSON body with lowercase property names usuario and senha.
        var resposta = await servidor.Cliente.PostAsJsonAsync("/api/Usuarios/login", new { usuario = "MARIA", senha = "segredo" });

        // Nenhuma chave gravada confere, nem a nula: o login é recusado e nenhuma sessão nem token são criados
        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        Assert.Contains("Instalação danificada, verifique o licenciamento.", await resposta.Content.ReadAsStringAsync());
        // A new context opened after the response, to read what the request left in the database.
        using var depois = new ObterDBContext().Obter();
        Assert.Empty(depois.SessoesAplicativo.ToList());
        Assert.Empty(depois.TokenUsuario.ToList());
    }

    [Fact]
    public async Task LoginNenhum_AutenticacaoDesativada_RespondeSemTokenESemGravar()
    {
        AmbienteDeTeste.NovoBancoSqlite();

        using var servidor = new ServidorDeTeste();
        // Any credentials are used, since the outcome does not depend on them.
        var resposta = await servidor.Cliente.PostAsJsonAsync("/api/Usuarios/login", new { usuario = "QUALQUER", senha = "x" });

        Assert.True(resposta.IsSuccessStatusCode);
        // Empty body and no token row: nothing is looked up or written.
        Assert.Equal("", await resposta.Content.ReadAsStringAsync());
        using var db = new ObterDBContext().Obter();
        Assert.Empty(db.TokenUsuario.ToList());
    }

    [Fact]
    public async Task ObterDadosPorTokenEnterprise_TokenGravado_DevolveOUsuarioDoToken()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable("AUTENTICACAO_USUARIO", "ENTERPRISE");
        string hash = Guid.NewGuid().ToString("N");
        using (var db = DadosDeTeste.Contexto())
        {
            DadosDeTeste.GravarUsuario(db, 1001, "MARIA", "segredo");
            DadosDeTeste.GravarToken(db, 1, 1001, hash, 2001, DateTime.Now.AddHours(1));
        }

        using var servidor = new ServidorDeTeste();
        // The token travels in the query string, not in Authorization.
        var resposta = await servidor.Cliente.GetAsync($"/api/Usuarios/obterDadosPorToken?token={hash}");

        Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
        var dados = JObject.Parse(await resposta.Content.ReadAsStringAsync());
        // The response uses camelCase names, so the user oid is read as oidUsuario.
        Assert.Equal(1001, (int)dados["oidUsuario"]);
    }

    [Fact]
    public async Task ObterDadosPorTokenNenhum_SemBaseDeUsuarios_RespondeSemDados()
    {
        AmbienteDeTeste.NovoBancoSqlite();

        using var servidor = new ServidorDeTeste();
        var resposta = await servidor.Cliente.GetAsync("/api/Usuarios/obterDadosPorToken?token=abc");

        // NENHUM não consulta nada
        Assert.True(resposta.IsSuccessStatusCode);
        Assert.Equal("", await resposta.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ValidarToken_ChegaNaConsultaTSqlDoTokenUsuario_QueSoORealSqlServerAtende()
    {
        AmbienteDeTeste.NovoBancoSqlite();

        using var servidor = new ServidorDeTeste();
        var resposta = await servidor.Cliente.GetAsync("/api/Usuarios/validarToken?token=abc");

        // O caso de uso consulta web.TokenUsuario com SELECT TOP 1 por uma SqlConnection (T-SQL): sem SQL Server
        // a conexão falha e o erro de exceção (E0000) volta ao chamador
        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        // The error code is read from the JSON property codigoErro.
        Assert.Equal("E0000", (string)JObject.Parse(await resposta.Content.ReadAsStringAsync())["codigoErro"]);
    }
}
