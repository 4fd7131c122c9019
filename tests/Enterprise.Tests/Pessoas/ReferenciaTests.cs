/*
 * Exercises the reference-data and LGPD controllers directly against a fresh SQLite database. Each
 * test calls AmbienteDeTeste.NovoBancoSqlite before opening a context from DadosDeReferencia, then
 * seeds rows through EF or raw SQL. It builds a controller with that context and a new
 * TransactionContext and inspects the IActionResult. Two helpers unwrap results: Erro expects a
 * BadRequest carrying an ErroSistema and returns its message, while Json expects an Ok and
 * serializes its value so assertions can search the text. Empty listings, unknown ids, malformed
 * CEP and CPF, and a missing user id are all covered alongside successful lookups.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.LojaCompra;
using Enterprise.UseCases.ProfissionalIndicador;
using Enterprise.UseCases.TrabalhadorTecnico;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Enterprise.Tests.Pessoas;

/// <summary>Fornecedores, vendedores, técnicos e indicadores; CEP e bairros; LGPD.</summary>
[Collection("ambiente")]
public class ReferenciaTests
{
    /// <summary>
    /// Shared logged-in user with OidUsuario 1 for actions that take a UsuarioLogado; the
    /// anonymization test builds its own instance so it can pass 0.
    /// </summary>
    private static readonly UsuarioLogado Usuario = new() { OidUsuario = 1 };

    /// <summary>
    /// Fails the test unless the action returned a BadRequestObjectResult whose Value is an
    /// ErroSistema, and returns only Mensagem so callers can match part of it with Assert.Contains.
    /// </summary>
    private static string Erro(IActionResult resposta)
        => Assert.IsType<ErroSistema>(Assert.IsType<BadRequestObjectResult>(resposta).Value).Mensagem;

    /// <summary>
    /// Serializes the Ok payload with Newtonsoft; an empty collection comes out as "[]", which the
    /// listing test compares against.
    /// </summary>
    private static string Json(IActionResult resposta) => JsonConvert.SerializeObject(Assert.IsType<OkObjectResult>(resposta).Value);

    [Fact]
    public async Task FornecedoresVendedoresTecnicosEIndicadoresListamEConsultam()
    {
        // The new database is created before the context is opened, so the context starts on empty
        // tables; every test in this class keeps that order.
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        var tx = new TransactionContext();

        // With nothing seeded, each listing or search returns Ok with an empty array, while an
        // unknown supplier id becomes a BadRequest whose message names the id.
        Assert.Equal("[]", Json(await new FornecedoresController(db, tx).ListarTodos(null, null, null)));
        Assert.Contains("Fornecedor 123 não encontrado", Erro(await new FornecedoresController(db, tx).Obter(123, Usuario)));
        Assert.Equal("[]", Json(await new TrabalhadoresTecnicosController(db, tx).Buscar(new BuscarTrabalhadoresTecnicosInput { Nome = "JOSE" }, Usuario)));
        Assert.Equal("[]", Json(await new ProfissionaisIndicadoresController(db, tx).Buscar(new BuscarProfissionaisIndicadoresInput { Nome = "ANA" }, Usuario)));
    }

    [Fact]
    public async Task LojasComprasBuscaPorNomeEntreDuas()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        // Duas pessoas jurídicas classificadas numa categoria descendente de LOJA_COMPRA (39861).
        db.Database.ExecuteSqlRaw(
            "INSERT INTO ITEM (OID, NOME, EXCLUIDO) VALUES (39861, 'LOJA COMPRA', 0), (39870, 'LOJA DE FABRICA', 0), (3001, 'LOJA CENTRO', 0), (3002, 'DEPOSITO NORTE', 0);" +
            "INSERT INTO CATEGORIA (OID, RSUPER) VALUES (39861, 39861), (39870, 39861);" +
            "INSERT INTO DESCENDENCIA (RSUB, RSUPER) VALUES (39870, 39861);" +
            "INSERT INTO PESSOA (OID, IDENTIFICADOR) VALUES (3001, '11222333000181'), (3002, '11444777000161');" +
            "INSERT INTO PESSOAJURIDICA (OID) VALUES (3001), (3002);" +
            "INSERT INTO CLASSIFICACAO (RITEM, RCATEGORIA) VALUES (3001, 39870), (3002, 39870);");

        // Of the two legal entities, only 3001 'LOJA CENTRO' contains 'LOJA'; 3002 'DEPOSITO
        // NORTE' has the same classification but its name does not match, so exactly one result is
        // expected.
        var resposta = await new LojasComprasController(db, new TransactionContext()).Buscar(new BuscarLojasComprasInput { Nome = "LOJA" }, Usuario);

        // The Ok value is cast to IEnumerable<LojaCompraOutput>, and Assert.Single fails on zero
        // matches or on several.
        var loja = Assert.Single((IEnumerable<LojaCompraOutput>)Assert.IsType<OkObjectResult>(resposta).Value);
        Assert.Equal(3001, loja.Oid);
        // The specialization is reported by the ITEM name of the classifying child category 39870,
        // not of the root 39861.
        Assert.Equal("LOJA DE FABRICA", Assert.Single(loja.Especializacoes).Tipo);
    }

    /// <summary>
    /// One value is too short and the other has eight characters but includes a letter; the
    /// expected message echoes the input in brackets.
    /// </summary>
    [Theory]
    [InlineData("123", "CEP [123] inválido")]
    [InlineData("8002031A", "CEP [8002031A] inválido")]
    public async Task CepExigeOitoDigitos(string cep, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();

        Assert.Contains(mensagem, Erro(await new CepController(db, new TransactionContext()).Buscar(cep, Usuario)));
    }

    [Fact]
    public async Task LgpdConsultaPorCpfERelatorio()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        // Person 5001 is seeded with a formatted CPF, and the lookups below use the same formatted
        // string.
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");
        var controller = new ConsultasLGPDController(db, new TransactionContext());

        Assert.Contains("MARIA DA SILVA", Json(await controller.Buscar("529.982.247-25", Usuario)));
        var relatorio = await controller.GerarRelatorio("529.982.247-25", Usuario);
        // Only the result type is checked: any FileResult subtype passes and the file contents are
        // not read.
        Assert.IsAssignableFrom<FileResult>(relatorio);
    }

    [Fact]
    public async Task LgpdConsultaListaCadaEmailDaPessoa()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();
        DadosDeReferencia.CriarPessoaFisica(db, 5001, "MARIA DA SILVA", "529.982.247-25");
        // Category 1073 is the RTIPO of both COMUNICACAO rows inserted below.
        db.Categorias.Add(new Categoria { Oid = 1073, Nome = "E-MAIL", Codigo = "", Observacao = "", NomeInterno = "EMAIL", CategoriaPaiOid = 2, EscopoOid = 7 });
        db.SaveChanges();
        // IDENT é identidade no SQL Server: aqui vai à mão.
        db.Database.ExecuteSqlRaw("INSERT INTO COMUNICACAO (OID, IDENT, RITEM, RTIPO, VALOR) VALUES (6001, 1, 5001, 1073, 'maria@casa.com.br'), (6002, 2, 5001, 1073, 'maria@trabalho.com.br')");

        string json = Json(await new ConsultasLGPDController(db, new TransactionContext()).Buscar("529.982.247-25", Usuario));

        // The addresses were inserted in lower case, and the case-sensitive Contains requires the
        // JSON to carry them in upper case; both rows of person 5001 must appear.
        Assert.Contains("MARIA@CASA.COM.BR", json);
        Assert.Contains("MARIA@TRABALHO.COM.BR", json);
    }

    /// <summary>
    /// Each row trips a different check: a malformed CPF with a valid user, then valid CPF digits
    /// with OidUsuario 0.
    /// </summary>
    [Theory]
    [InlineData("123", 1, "CPF informado inválido")]
    [InlineData("52998224725", 0, "OidUsuario é obrigatório")]
    public async Task LgpdAnonimizarValidaCpfEUsuario(string cpf, int oidUsuario, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = DadosDeReferencia.NovoContexto();

        // A fresh UsuarioLogado is built here instead of the shared one so the user id can vary
        // per row.
        var resposta = await new ConsultasLGPDController(db, new TransactionContext()).Anonimizar(cpf, new UsuarioLogado { OidUsuario = oidUsuario });

        Assert.Contains(mensagem, Erro(resposta));
    }
}
