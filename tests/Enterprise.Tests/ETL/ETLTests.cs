/*
 * Exercises the ETL endpoints in two ways: directly, by building ETLController instances over a
 * SQLite context that share one GerenciadorSessaoETL, and over HTTP through ServidorDeTeste, where
 * each request is signed with headers from EtlAssinaturaHeadersFactory. The direct tests check how
 * session and load open and close, that a second session is refused, and that each load rejects a
 * missing key, an inactive load, an empty body or a missing UsuarioOid. The HTTP tests set the
 * signing-key environment variable, then open the session and the load through signed calls. After
 * that they alter headers to see which requests come back 401. Each test that sets the variable
 * clears it in finally, so later tests in the same collection start without keys.
 */
using System.Collections.Immutable;
using System.Text;
using Enterprise.Application.ContextoETL;
using Enterprise.DB.TransactionContext;
using Enterprise.Tests.Pessoas;
using Enterprise.Tests.Seguranca;
using Enterprise.UseCases.ETL;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Web.Controllers;
using Enterprise.Web.Seguranca;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace Enterprise.Tests.ETL;

/// <summary>
/// /api/ETL: sessão (GerenciadorSessaoETL, singleton no Startup), contratos de entrada, as portas de cada
/// carga (chave da sessão, carga ativa, corpo, usuário) e a assinatura HMAC (EtlAssinaturaMiddleware, pela API).
/// As cargas em si gravam por GerarOid/ExecutarSQL (T-SQL, SqlConnection): só no SQL Server.
/// </summary>
[Collection("ambiente")]
public class ETLTests
{
    /// <summary>
    /// A 32-character hexadecimal value that IniciarSessao accepts. SessaoSoAbreComHashMd5 shows
    /// that a value without this shape is refused with "Hash de sessão inválido".
    /// </summary>
    private const string Hash = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// The controller keeps no session state of its own. Controllers built over the same
    /// GerenciadorSessaoETL see the same session and load, even when each call uses a new
    /// controller.
    /// </summary>
    private static ETLController NovoController(EnterpriseDBContext db, GerenciadorSessaoETL sessao)
        => new(db, new TransactionContext(), new ObterDadosUsuario(), new ObterContratoEntradaETL(), sessao);

    /// <summary>
    /// The Ok value is read through reflection on its "chave" property because its type is not
    /// declared here. A non-Ok result fails the IsType assertion, and a missing property throws on
    /// the null GetProperty result.
    /// </summary>
    private static string Chave(IActionResult resposta)
        => (string)Assert.IsType<OkObjectResult>(resposta).Value!.GetType().GetProperty("chave")!.GetValue(((OkObjectResult)resposta).Value);

    [Fact]
    public async Task SessaoECargaAbremEFecham()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var sessao = new GerenciadorSessaoETL();

        string chave = Chave(await NovoController(db, sessao).IniciarSessao(Hash));
        // The same hash again while a session is open must give Conflict, not a second key.
        Assert.IsType<ConflictObjectResult>(await NovoController(db, sessao).IniciarSessao(Hash));
        Assert.IsType<OkObjectResult>(await NovoController(db, sessao).IniciarCarga(chave));
        // CargaAtiva is read from the shared manager, so it shows the load opened through a
        // different controller instance.
        Assert.True(sessao.CargaAtiva);
        Assert.IsType<OkObjectResult>(await NovoController(db, sessao).FinalizarCarga(chave));
        Assert.IsType<OkObjectResult>(await NovoController(db, sessao).FinalizarSessao(chave));

        // Once FinalizarSessao has run, the old key no longer opens a load and gets Unauthorized.
        Assert.False(sessao.SessaoAtiva);
        Assert.IsType<UnauthorizedObjectResult>(await NovoController(db, sessao).IniciarCarga(chave));
    }

    [Fact]
    public async Task ContratosDeEntradaFormamOCatalogo()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var controller = NovoController(db, new GerenciadorSessaoETL());

        // The Ok value is cast to ContratoEntradaETLOutput so its Campos can be checked.
        var pessoa = (ContratoEntradaETLOutput)Assert.IsType<OkObjectResult>(await controller.ObterContratoPessoa()).Value;
        var catalogo = Assert.IsType<CatalogoContratosETL>(Assert.IsType<OkObjectResult>(await controller.ObterTodosContratos()).Value);

        Assert.NotEmpty(pessoa.Campos);
        // Catalog keys are display names; "Estoque Fiscal" contains a space, so a lookup must use
        // the exact text.
        Assert.True(catalogo.ContainsKey("Pessoa") && catalogo.ContainsKey("Produto") && catalogo.ContainsKey("Estoque Fiscal"));
    }

    [Theory]
    [InlineData("sem-chave")]
    [InlineData("sem-carga")]
    [InlineData("corpo-vazio")]
    [InlineData("sem-usuario")]
    public async Task CargasDePessoaProdutoEEstoqueExigemSessaoCargaCorpoEUsuario(string caso)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        var sessao = new GerenciadorSessaoETL();
        var controller = NovoController(db, sessao);
        string chave = Chave(await controller.IniciarSessao(Hash));
        // Every case except sem-carga opens the load. sem-carga therefore has a valid key and
        // isolates the active-load check.
        if (caso != "sem-carga") await controller.IniciarCarga(chave);

        switch (caso)
        {
            case "sem-chave":
                // A null key is refused with 401 even though the body carries a UsuarioOid.
                Assert.IsType<UnauthorizedObjectResult>(await controller.IncluirEstoqueFiscal(null, new CadastrarEstoqueFiscalETLInput { UsuarioOid = 1 }));
                break;
            case "sem-carga":
                // A valid key with no load opened also gives 401, not 400.
                Assert.IsType<UnauthorizedObjectResult>(await controller.IncluirProduto(chave, new CadastrarProdutoETLInput { UsuarioOid = 1 }));
                break;
            case "corpo-vazio":
                // A null body gives BadRequest whose ErroSistema carries this exact message.
                var vazio = Assert.IsType<BadRequestObjectResult>(await controller.IncluirProduto(chave, null));
                Assert.Equal("Dados de entrada inválidos.", ((ErroSistema)vazio.Value).Mensagem);
                break;
            case "sem-usuario":
                // An empty input object, not null, reaches the field check, and the error names
                // UsuarioOid.
                var semUsuario = Assert.IsType<BadRequestObjectResult>(await controller.IncluirPessoa(chave, new CadastrarPessoaETLInput()));
                Assert.Contains("UsuarioOid", ((ErroSistema)semUsuario.Value).Mensagem);
                break;
        }
    }

    [Fact]
    public void CargaDePessoaComCpfSemMascaraDePessoaJaCadastradaEhRecusada()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        // The existing person is stored with the CPF in its punctuated form.
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");

        // The input sends the same CPF as eleven bare digits. The refusal expected below shows
        // that the duplicate check matches the two forms. dryRun is passed as true.
        var resultado = new CadastrarPessoaETL().Executar(
            new CadastrarPessoaETLInput { UsuarioOid = 1, TipoPessoa = "PF", Nome = "MARIA DA SILVA", CpfCnpj = "52998224725", ListaOids = Enumerable.Range(1, 8).ToImmutableList() },
            db, new CadastrarEnderecoETL(), new TransactionContext(), dryRun: true);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("já cadastrado", resultado.Erro.Mensagem);
    }

    [Theory]
    [InlineData("nao-e-md5", "Hash de sessão inválido")]
    public void SessaoSoAbreComHashMd5(string hash, string mensagem)
    {
        // Called on the manager directly, without a controller or database. It returns a success
        // flag and a message.
        var (sucesso, texto) = new GerenciadorSessaoETL().IniciarSessao(hash);

        Assert.False(sucesso);
        Assert.Contains(mensagem, texto);
    }

    // Carga de produto: o código seguinte a um código numérico terminado em 9999 mantém os cinco dígitos.
    [Fact]
    public void CargaDeProduto_CodigoSeguinteA09999Eh10000()
    {
        // Runs on a new CadastrarProdutoETL instance with no database, with null as the second
        // argument.
        Assert.Equal("10000", new Enterprise.UseCases.ETL.CadastrarProdutoETL()._RetornarCodigoProduto("09999", null));
    }

    /// <summary>
    /// Chamada pela API (a assinatura é conferida pelo EtlAssinaturaMiddleware que o Startup liga), assinada com a
    /// chave "empresa-teste" de ETL_COMPANY_KEYS; alterar mexe nos headers antes do envio.
    /// </summary>
    private static async Task<HttpResponseMessage> ChamarComAssinatura(HttpClient cliente, string metodo, string path, string corpo, string chave = null, string query = "", Action<HeaderDictionaryAlterar> alterar = null)
    {
        // The signature covers these bytes, so they must come from the same string that is sent as
        // the body; GET signs the bytes of an empty string.
        var bytes = Encoding.UTF8.GetBytes(corpo);
        var requisicao = new HttpRequestMessage(new HttpMethod(metodo), path + query);
        // Only non-GET requests get a JSON body.
        if (metodo != "GET") requisicao.Content = new StringContent(corpo, Encoding.UTF8, "application/json");
        // Path and query are passed to the factory separately, and the request URI joins them, so
        // the query used in signing must be the one sent.
        var headers = EtlAssinaturaHeadersFactory.Criar("empresa-teste", "segredo-teste", metodo, path, query, bytes);
        // The alteration runs after signing. Any header it changes no longer agrees with the
        // signature unless it rebuilds the whole set, as Refazer does.
        alterar?.Invoke(new HeaderDictionaryAlterar(headers));
        foreach (var (nome, valor) in headers) requisicao.Headers.Add(nome, valor);
        // The session key is added outside the headers dictionary. Clearing the signed headers
        // therefore still sends X-ETL-Chave.
        if (chave is not null) requisicao.Headers.Add("X-ETL-Chave", chave);
        return await cliente.SendAsync(requisicao);
    }

    /// <summary>
    /// Wraps the mutable header dictionary so that the alteration lambda can replace or clear its
    /// entries.
    /// </summary>
    public record HeaderDictionaryAlterar(Dictionary<string, string> Headers);

    /// <summary>Abre a sessão ETL e a carga por chamadas assinadas; devolve a chave da sessão.</summary>
    private static async Task<string> AbrirSessaoECarga(HttpClient cliente)
    {
        // The hash travels in the query string, which is included in the signature.
        var sessao = await ChamarComAssinatura(cliente, "POST", "/api/ETL/iniciarSessao", "", query: "?hash=" + Hash);
        string chave = (string)JObject.Parse(await sessao.Content.ReadAsStringAsync())["chave"];
        // Opening the load must return 200, so a later 401 can only come from the request under
        // test.
        Assert.Equal(200, (int)(await ChamarComAssinatura(cliente, "POST", "/api/ETL/iniciarCarga", "", chave)).StatusCode);
        return chave;
    }

    [Theory]
    [InlineData("valida", true)]
    [InlineData("sem-headers", false)]
    [InlineData("assinatura-errada", false)]
    [InlineData("keyid-desconhecido", false)]
    [InlineData("timestamp-expirado", false)]
    public async Task AssinaturaHmacDasChamadasETL(string caso, bool passa)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // Registers the empresa-teste key before ServidorDeTeste is created. Every signed call in
        // this test, including session opening, uses this key.
        Environment.SetEnvironmentVariable(EtlAssinaturaConfiguracao.NOME_VARIAVEL_CHAVES, "empresa-teste=segredo-teste");
        try
        {
            using var servidor = new ServidorDeTeste();
            string chave = await AbrirSessaoECarga(servidor.Cliente);

            // The body has Nome but no UsuarioOid. A request that gets past the middleware is
            // therefore answered 400 by the controller.
            var resposta = await ChamarComAssinatura(servidor.Cliente, "POST", "/api/ETL/pessoa", "{\"Nome\":\"MARIA\"}", chave, alterar: a =>
            {
                switch (caso)
                {
                    // Removes all signed headers, but X-ETL-Chave is still sent.
                    case "sem-headers": a.Headers.Clear(); break;
                    case "assinatura-errada": a.Headers[ApiAssinaturaHeaders.Signature] = "AAAA"; break;
                    case "keyid-desconhecido": a.Headers[ApiAssinaturaHeaders.KeyId] = "outra"; break;
                    // Moves the timestamp one hour into the past while leaving the signature
                    // computed for the original value.
                    case "timestamp-expirado": a.Headers[ApiAssinaturaHeaders.Timestamp] = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds().ToString(); break;
                }
            });

            // Assinada, a carga chega ao controller, que recusa o corpo sem UsuarioOid; sem assinatura válida o middleware recusa antes
            Assert.Equal(passa ? 400 : 401, (int)resposta.StatusCode);
            // The controller's UsuarioOid message appears only when the request got past the
            // middleware. This tells the two refusals apart by body as well as by status.
            Assert.Equal(passa, (await resposta.Content.ReadAsStringAsync()).Contains("UsuarioOid"));
        }
        finally
        {
            // Clears the variable even when an assertion fails, so other tests in the collection
            // do not inherit the key.
            Environment.SetEnvironmentVariable(EtlAssinaturaConfiguracao.NOME_VARIAVEL_CHAVES, null);
        }
    }

    [Fact]
    public async Task NonceNaoPodeSerReutilizadoEContratoDispensaAssinatura()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable(EtlAssinaturaConfiguracao.NOME_VARIAVEL_CHAVES, "empresa-teste=segredo-teste");
        try
        {
            using var servidor = new ServidorDeTeste();
            string chave = await AbrirSessaoECarga(servidor.Cliente);
            // The "N" format gives 32 hex digits with no hyphens.
            string nonce = Guid.NewGuid().ToString("N");
            // Refazer re-signs with the same method, path and body, plus a fixed nonce. The first
            // call therefore carries a valid signature, so any status other than 401 is
            // acceptable.
            var primeira = await ChamarComAssinatura(servidor.Cliente, "POST", "/api/ETL/produto", "{}", chave, alterar: a => Refazer(a, "/api/ETL/produto", nonce));
            // The second request has a valid signature but reuses the nonce, and must be refused
            // with 401.
            var repetida = await ChamarComAssinatura(servidor.Cliente, "POST", "/api/ETL/produto", "{}", chave, alterar: a => Refazer(a, "/api/ETL/produto", nonce));
            // A GET to the contract endpoint with every signing header removed and no session key
            // must still return 200.
            var contrato = await ChamarComAssinatura(servidor.Cliente, "GET", "/api/ETL/pessoa/contrato", "", alterar: a => a.Headers.Clear());

            Assert.NotEqual(401, (int)primeira.StatusCode);
            Assert.Equal(401, (int)repetida.StatusCode);
            Assert.Equal(200, (int)contrato.StatusCode);
        }
        finally
        {
            Environment.SetEnvironmentVariable(EtlAssinaturaConfiguracao.NOME_VARIAVEL_CHAVES, null);
        }

        // Path, method and body must match the request being sent, because they are passed to
        // Criar to build the signature.
        static void Refazer(HeaderDictionaryAlterar a, string path, string nonce)
        {
            var novos = EtlAssinaturaHeadersFactory.Criar("empresa-teste", "segredo-teste", "POST", path, "", Encoding.UTF8.GetBytes("{}"), nonce: nonce);
            a.Headers.Clear();
            foreach (var (k, v) in novos) a.Headers[k] = v;
        }
    }
}
