/*
 * Covers the report center in two classes. CentralDeRelatoriosTests calls the favorite,
 * saved-filter and ordering use cases directly, on a SQLite context whose logged-in user is a
 * Usuario row created during setup. CentralDeRelatoriosControllerTests goes through
 * RelatoriosController with a plain context. It checks ordering options by report code and
 * refusals when the token carries no user. Use-case failures surface as StatusOperacao.ERRO with
 * Erro.Mensagem, while controller failures surface as a BadRequest carrying an ErroSistema.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.CentralDeRelatorios;
using Enterprise.UseCases.CentralDeRelatorios.Filtros;
using Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos;
using Enterprise.Services;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Central de relatórios: favoritos e filtros salvos (tabelas do esquema rel, gravadas pelo EF no SQLite),
/// ordenação pelo dataset do código do relatório.
/// </summary>
[Collection("ambiente")]
public class CentralDeRelatoriosTests
{
    /// <summary>
    /// The user oid that setup inserts; tests pass it both as the owner and as the acting user.
    /// </summary>
    private const int OID_USUARIO = 7001;

    private static EnterpriseDBContext NovoContextoComUsuario()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // O usuário é gravado por outro (o cadastro grava ATUALIZADOPOR = usuário logado; o próprio usuário ainda não existe)
        var db = new ObterDBContext().Obter()
            .SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = 1, Logado = true }));
        db.Usuarios.Add(new Usuario { Oid = OID_USUARIO, Nome = "RELATORIOS" });
        db.SaveChanges();
        // SetarUsuarioLogadoAccessor returns the context, so it can be chained and called again to
        // switch the acting user to 7001 for every later write.
        return db.SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(new UsuarioLogado { OidUsuario = OID_USUARIO, Logado = true }));
    }

    [Fact]
    public void Favoritar_DoisRelatorios_ListaOsDoisDoUsuario()
    {
        using var db = NovoContextoComUsuario();

        var r1 = new FavoritarRelatorio().Executar("r0008", OID_USUARIO, OID_USUARIO, db, new TransactionContext());
        var r2 = new FavoritarRelatorio().Executar("R0025", OID_USUARIO, OID_USUARIO, db, new TransactionContext());
        // Codes are compared case-insensitively: 'r0008' is listed as R0008, and this second R0008
        // is rejected as a duplicate.
        var repetido = new FavoritarRelatorio().Executar("R0008", OID_USUARIO, OID_USUARIO, db, new TransactionContext());

        Assert.Equal(StatusOperacao.SUCESSO, r1.Status);
        Assert.Equal(StatusOperacao.SUCESSO, r2.Status);
        Assert.Equal(StatusOperacao.ERRO, repetido.Status);
        Assert.Contains("já cadastrado como favorito", repetido.Erro.Mensagem);

        // The first argument is null; results are sorted before comparing, so the order the use
        // case returns does not matter.
        var lista = new ListarRelatoriosFavoritos().Executar(null, OID_USUARIO, OID_USUARIO, db);
        Assert.Equal(StatusOperacao.SUCESSO, lista.Status);
        Assert.Equal(new[] { "R0008", "R0025" }, lista.Resultado.Select(f => f.CodigoRelatorio).OrderBy(c => c));
    }

    [Fact]
    public void SalvarFiltro_DoisFiltros_ListaPorRelatorio()
    {
        using var db = NovoContextoComUsuario();

        // Filter bodies are passed as JSON text; two filters with different names on the same
        // report are both kept.
        var f1 = new SalvarFiltroRelatorio().Executar("Mês atual", "R0008", "{\"DataInicial\":\"2026-12-01\"}", OID_USUARIO, OID_USUARIO, db, new TransactionContext());
        var f2 = new SalvarFiltroRelatorio().Executar("Só filial 01", "R0008", "{\"Filiais\":{\"Valor\":[\"01\"]}}", OID_USUARIO, OID_USUARIO, db, new TransactionContext());

        Assert.Equal(StatusOperacao.SUCESSO, f1.Status);
        Assert.Equal(StatusOperacao.SUCESSO, f2.Status);

        var lista = new ListarFiltrosRelatorio().Executar(null, "R0008", OID_USUARIO, OID_USUARIO, db);
        Assert.Equal(StatusOperacao.SUCESSO, lista.Status);
        Assert.Equal(new[] { "Mês atual", "Só filial 01" }, lista.Resultado.Select(f => f.Nome).OrderBy(n => n));
    }

    /// <summary>
    /// Each row breaks one input: an empty name, the code X12, unparsable JSON, and user 9999,
    /// which has no Usuario row. All four must share error code E000A.
    /// </summary>
    [Theory]
    [InlineData("", "R0008", "{}", OID_USUARIO, "Nome do filtro não informado.")]
    [InlineData("Filtro", "X12", "{}", OID_USUARIO, "Código do relatório inválido.")]
    [InlineData("Filtro", "R0008", "{não é json", OID_USUARIO, "Filtro inválido.")]
    [InlineData("Filtro", "R0008", "{}", 9999, "Usuário não cadastrado.")]
    public void SalvarFiltro_EntradaInvalida_RecusaComMensagem(string nome, string codigo, string filtro, int oidUsuario, string mensagem)
    {
        using var db = NovoContextoComUsuario();

        var resultado = new SalvarFiltroRelatorio().Executar(nome, codigo, filtro, oidUsuario, oidUsuario, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Equal("E000A", resultado.Erro.CodigoErro);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
        // Confirms that the refusal left no filter row behind.
        Assert.Empty(db.FiltrosRelatorios.ToList());
    }

    [Fact]
    public void SalvarFiltro_NomeRepetidoNoMesmoRelatorio_Recusa()
    {
        using var db = NovoContextoComUsuario();
        // The first save is not checked; only the second, with the same name and report, is
        // expected to fail.
        new SalvarFiltroRelatorio().Executar("Padrão", "R0008", "{}", OID_USUARIO, OID_USUARIO, db, new TransactionContext());

        var repetido = new SalvarFiltroRelatorio().Executar("Padrão", "R0008", "{}", OID_USUARIO, OID_USUARIO, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, repetido.Status);
        Assert.Contains("já existe", repetido.Erro.Mensagem);
    }

    [Fact]
    public void ListarOpcoesOrdenacao_CodigoInvalido_Recusa()
    {
        using var db = NovoContextoComUsuario();

        var codigoInvalido = new ListarOpcoesOrdenacaoRelatorio().Executar("ZZZ", db);

        Assert.Equal(StatusOperacao.ERRO, codigoInvalido.Status);
        Assert.Contains("Código do relatório inválido.", codigoInvalido.Erro.Mensagem);
    }
}

/// <summary>
/// Central de relatórios pelo controller (como o programa liga): opções de ordenação por código, permissões e envio por e-mail.
/// </summary>
[Collection("ambiente")]
public class CentralDeRelatoriosControllerTests
{
    /// <summary>
    /// Builds the controller on a plain context with no logged-in user accessor and hands the
    /// context back through out so each test can dispose it.
    /// </summary>
    private static Enterprise.Web.Controllers.RelatoriosController NovoController(out EnterpriseDBContext db)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        db = new ObterDBContext().Obter();
        return new Enterprise.Web.Controllers.RelatoriosController(db, new TransactionContext());
    }

    [Theory]
    [InlineData("R0049", "Conta/Caixa")]   // tesouraria: opções declaradas no dataset
    [InlineData("R0026", null)]            // pedidos de compras: construtor com o tipo do relatório
    public async Task Ordenacao_PeloCodigo_CriaODatasetEListaAsOpcoes(string codigo, string primeiraOpcao)
    {
        var controller = NovoController(out var db);
        using (db)
        {
            var resposta = await controller.ObterOrdenacaoRelatorio(codigo);

            var ok = Assert.IsType<Microsoft.AspNetCore.Mvc.OkObjectResult>(resposta);
            var opcoes = Assert.IsAssignableFrom<IEnumerable<Enterprise.Datasets.Lib.OrdemRelatorioOutput>>(ok.Value).ToList();
            // For R0026 the list is expected to be empty, so FirstOrDefault yields null and
            // matches the null InlineData.
            Assert.Equal(primeiraOpcao, opcoes.FirstOrDefault()?.Descricao);
        }
    }

    [Fact]
    public async Task Permissao_SemUsuarioNoToken_Recusa()
    {
        var controller = NovoController(out var db);
        using (db)
        {
            // An empty UsuarioLogado stands for a token that carries no user id.
            var resposta = await controller.ListarPermissaoRelatorios(new UsuarioLogado());

            var erro = Assert.IsType<ErroSistema>(Assert.IsType<Microsoft.AspNetCore.Mvc.BadRequestObjectResult>(resposta).Value);
            Assert.Contains("OidUsuario é obrigatório.", erro.Mensagem);
        }
    }

    [Fact]
    public async Task EnviarPorEmail_SemUsuarioNoToken_Recusa()
    {
        var controller = NovoController(out var db);
        using (db)
        {
            // The payload is otherwise complete; the expected refusal concerns only the missing
            // user and carries code E000A.
            var resposta = await controller.EnviarRelatorioPorEmail(new EnviarEmailRelatorioInput
            {
                Destinatarios = new List<string> { "compras@exemplo.com.br" },
                Assunto = "R0008",
                CorpoMensagem = "Segue o relatório."
            }, new UsuarioLogado());

            var erro = Assert.IsType<ErroSistema>(Assert.IsType<Microsoft.AspNetCore.Mvc.BadRequestObjectResult>(resposta).Value);
            Assert.Equal("E000A", erro.CodigoErro);
            Assert.Contains("Não foi possível obter o OidUsuario através do Token.", erro.Mensagem);
        }
    }
}
