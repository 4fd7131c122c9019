/*
 * Covers AuthMiddleware from two sides. The first test runs a live API host with
 * AUTENTICACAO_USUARIO=ENTERPRISE and SQLite rows for one user and two tokens. It sends requests
 * with no token, an expired one, an unknown one and a valid one, and checks each status code. The
 * second test builds the access rules from a service provider whose IRoles gives a fixed answer,
 * then compares Permitido for a method and path. That separates the rule table from token lookup.
 */
using System.Net;
using Enterprise.DI;
using Enterprise.Web.Seguranca;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// AuthMiddleware com as regras de ObterRegrasAcesso: sem token válido recusa (401) onde as regras exigem e deixa
/// passar as rotas anônimas e as ações [AllowAnonymous].
/// </summary>
[Collection("ambiente")]
public class AuthMiddlewareTests
{
    [Fact]
    public async Task AutenticacaoEnterprise_RecusaSemTokenValidoEDeixaPassarAsRotasAnonimas()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // Set before ServidorDeTeste is built below, so the host starts in ENTERPRISE mode.
        Environment.SetEnvironmentVariable("AUTENTICACAO_USUARIO", "ENTERPRISE");
        // Guid "N" gives a 32-digit hex string used as the token hash. One token stays valid for
        // an hour; the other expired a day ago. Both belong to user 1001.
        string valido = Guid.NewGuid().ToString("N");
        string expirado = Guid.NewGuid().ToString("N");
        using (var db = DadosDeTeste.Contexto())
        {
            DadosDeTeste.GravarUsuario(db, 1001, "MARIA", "segredo");
            DadosDeTeste.GravarToken(db, 1, 1001, valido, 2001, DateTime.Now.AddHours(1));
            DadosDeTeste.GravarToken(db, 2, 1001, expirado, 2002, DateTime.Now.AddDays(-1));
        }

        using var servidor = new ServidorDeTeste();
        // POST requests get an empty JSON body "{}" so they reach the action. The token goes into
        // Authorization as-is, with no scheme, because TryAddWithoutValidation skips header format
        // checks.
        Task<HttpResponseMessage> Enviar(HttpMethod metodo, string caminho, string token = null)
        {
            var requisicao = new HttpRequestMessage(metodo, caminho);
            if (metodo == HttpMethod.Post)
                requisicao.Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json");
            if (token != null)
                requisicao.Headers.TryAddWithoutValidation("Authorization", token);
            return servidor.Cliente.SendAsync(requisicao);
        }

        // Rota que exige usuário autenticado
        Assert.Equal(HttpStatusCode.Unauthorized, (await Enviar(HttpMethod.Get, "/api/Usuarios/listarSessoes")).StatusCode);
        // The expired token and an unknown hash both get 401; only the stored, unexpired hash gets
        // 200.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Enviar(HttpMethod.Get, "/api/Usuarios/listarSessoes", expirado)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Enviar(HttpMethod.Get, "/api/Usuarios/listarSessoes", "desconhecido")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Enviar(HttpMethod.Get, "/api/Usuarios/listarSessoes", valido)).StatusCode);

        // Rotas anônimas nas regras e a ação [AllowAnonymous] passam sem token
        Assert.Equal(HttpStatusCode.BadRequest, (await Enviar(HttpMethod.Post, "/api/Usuarios/login")).StatusCode);
        // Only checks that the status is not 401, because the bogus token "x" may lead the action
        // to answer with some other status.
        Assert.NotEqual(HttpStatusCode.Unauthorized, (await Enviar(HttpMethod.Get, "/api/Usuarios/obterDadosPorToken?token=x")).StatusCode);
        // The internal clean-up route answers 200 without any token.
        Assert.Equal(HttpStatusCode.OK, (await Enviar(HttpMethod.Post, "/api/Usuarios/interno/encerrarSessoesZumbis")).StatusCode);

        // O hub de licenciamento não está entre as rotas anônimas: a negociação pede o token do usuário
        Assert.Equal(HttpStatusCode.Unauthorized, (await Enviar(HttpMethod.Post, "/hubs/licenciamento/negotiate?negotiateVersion=1&tokenEnterprise=" + valido)).StatusCode);
        // A token in the query string alone still gets 401; the same hash in Authorization gets
        // 200.
        Assert.Equal(HttpStatusCode.OK, (await Enviar(HttpMethod.Post, "/hubs/licenciamento/negotiate?negotiateVersion=1&tokenEnterprise=" + valido, valido)).StatusCode);
    }

    /// <summary>
    /// Stub IRoles whose two answers are fixed opposites, so the rules are tested without any token
    /// or database.
    /// </summary>
    private sealed class PapeisFixos : IRoles
    {
        private readonly bool _autenticado;
        public PapeisFixos(bool autenticado) => _autenticado = autenticado;
        public bool Autenticado(HttpContext context) => _autenticado;
        public bool NaoAutenticado(HttpContext context) => !_autenticado;
    }

    /// <summary>
    /// Every case is unauthenticated. GET on login is refused, while OPTIONS on a protected path
    /// and dated /logs paths pass. POST to a path that only extends login is refused, so the login
    /// rule does not cover sub-paths.
    /// </summary>
    [Theory]
    // Sem token: só as rotas anônimas da lista (as rotas que o teste pela API já percorre não se repetem aqui)
    [InlineData("GET", "/api/usuarios/login", false, false)]
    [InlineData("GET", "/logs/2024-01-01", false, true)]
    [InlineData("POST", "/api/etl/iniciarSessao", false, true)]
    [InlineData("OPTIONS", "/api/usuarios/listarsessoes", false, true)]
    [InlineData("GET", "/api/MuDllRest/ValidarDisponibilidade/", false, true)]
    [InlineData("POST", "/api/usuarios/login/outra", false, false)]
    public void RegrasDeAcesso_DecidemPeloMetodoCaminhoEAutenticacao(string metodo, string caminho, bool autenticado, bool permitido)
    {
        var servicos = new ServiceCollection().AddSingleton<IRoles>(new PapeisFixos(autenticado)).BuildServiceProvider();
        var regras = ObterRegrasAcesso._(servicos);
        var contexto = new DefaultHttpContext();
        contexto.Request.Method = metodo;
        contexto.Request.Path = caminho;

        // Permitido decides from the request method, the path and the IRoles answer alone.
        Assert.Equal(permitido, regras.Permitido(contexto));
    }
}
