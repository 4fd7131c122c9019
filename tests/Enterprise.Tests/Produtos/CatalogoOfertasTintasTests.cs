/*
 * Runs e-commerce catalog, offer and tint use cases against a SQLite context that
 * ContextoProdutos.Novo() creates for each test, disposed by `using`. Each test seeds its rows,
 * calls the use case's Executar, and checks Status, Erro.Mensagem and the fields of Resultado. The
 * converter test is the one exception: it builds an entity in memory and never touches the
 * context. The "ambiente" collection keeps these tests from running in parallel with other classes
 * in the same xUnit collection.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Oferta;
using Enterprise.UseCases.ProdutoECommerce;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Conversores;
using Enterprise.UseCases.Tintometrico;
using Enterprise.Utils;

namespace Enterprise.Tests.Produtos;

/// <summary>
/// Catálogo do e-commerce (variação/SKU), ofertas e tintométrico, sobre o SQLite.
/// </summary>
[Collection("ambiente")]
public class CatalogoOfertasTintasTests
{
    [Fact]
    public void ObterVariacao_PorIdEPorReferencia_DevolveOSkuDoProduto()
    {
        // One product with two SKUs, so each lookup has to pick the right one of two siblings.
        using var db = ContextoProdutos.Novo();
        db.ProdutosECommerce.Add(new ProdutoECommerce { Id = 1, Nome = "Tinta Acrílica", PlataformaECommerceOid = 39215, DataAtualizacaoCadastro = DateTime.Now });
        db.SkusProdutosECommerce.Add(new SkuProdutoECommerce { Id = 11, ProdutoECommerceId = 1, PlataformaECommerceOid = 39215, Nome = "18L Branco", Referencia = "TA-18-BR", CodigoProduto = "00001", CodigoEan = "7890000000017", DataAtualizacaoCadastro = DateTime.Now });
        db.SkusProdutosECommerce.Add(new SkuProdutoECommerce { Id = 12, ProdutoECommerceId = 1, PlataformaECommerceOid = 39215, Nome = "3,6L Branco", Referencia = "TA-36-BR", CodigoProduto = "00002", CodigoEan = "7890000000024", DataAtualizacaoCadastro = DateTime.Now });
        db.SaveChanges();

        // A lookup by SKU Id needs only the product id; a lookup by Referencia also takes
        // OidPlataforma, and the next test expects an error when that is missing.
        var porId = new ObterVariacao().Executar(new ObterVariacaoInput { IdProdutoECommerce = 1, Id = 12 }, db);
        var porReferencia = new ObterVariacao().Executar(new ObterVariacaoInput { IdProdutoECommerce = 1, Referencia = "TA-18-BR", OidPlataforma = 39215 }, db);

        // Erro?.Mensagem is the assertion message, so a failed status shows the use case's own
        // error text; `?.` keeps the message null-safe when Erro is null.
        Assert.True(porId.Status == StatusOperacao.SUCESSO, porId.Erro?.Mensagem);
        Assert.Equal("TA-36-BR", porId.Resultado.Variacao.Referencia);
        Assert.True(porReferencia.Status == StatusOperacao.SUCESSO, porReferencia.Erro?.Mensagem);
        // Reference "TA-18-BR" must resolve to SKU 11 and not 12, and the SKU's CodigoEan comes
        // back as Ean.
        Assert.Equal(11, porReferencia.Resultado.Variacao.Id);
        Assert.Equal("7890000000017", porReferencia.Resultado.Variacao.Ean);
    }

    /// <summary>
    /// The rows, in order: product id 0 gives the missing-id message; a reference without a
    /// platform gives the OidPlataforma message; product 9 in an empty database gives the not-found
    /// message with the id in brackets.
    /// </summary>
    [Theory]
    [InlineData(0, 12, null, null, "É obrigatório informar o Id do ProdutoECommerce")]
    [InlineData(1, null, "TA-18-BR", null, "É obrigatório informar o OidPlataforma")]
    [InlineData(9, 12, null, null, "ProdutoECommerce não encontrado para o Id [9]")]
    public void ObterVariacao_FiltroIncompletoOuProdutoDesconhecido_DevolveErro(int idProduto, int? id, string referencia, int? plataforma, string mensagem)
    {
        using var db = ContextoProdutos.Novo();

        var resultado = new ObterVariacao().Executar(new ObterVariacaoInput { IdProdutoECommerce = idProduto, Id = id, Referencia = referencia, OidPlataforma = plataforma }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        // Contains rather than Equal, so the message may carry extra text around the expected
        // phrase.
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Fact]
    public void ObterProdutoECommerce_CodigoErpSemProdutoNoErp_DevolveOProdutoComPrecoZero()
    {
        using var db = ContextoProdutos.Novo();
        db.DepartamentosECommerce.Add(new DepartamentoECommerce { Id = 1, Codigo = "1", Nome = "Tintas", PlataformaECommerceOid = 39215 });
        db.SubCategoriasECommercece.Add(new SubCategoriaECommerce { Id = 1, Codigo = "1", Nome = "Acrílicas", PlataformaECommerceOid = 39215 });
        // No ERP product with code "99999" is seeded, and the output is still expected to carry
        // that code as CodigoProdutoErp with a PrecoVenda of 0.
        db.SkusProdutosECommerce.Add(new SkuProdutoECommerce { Id = 11, ProdutoECommerceId = 1, PlataformaECommerceOid = 39215, Nome = "18L Branco", Referencia = "TA-18-BR", CodigoProduto = "99999", CodigoEan = "7890000000017", DataAtualizacaoCadastro = DateTime.Now });
        db.SaveChanges();
        // The product names SKU 11 as its SkuProdutoECommerceId while the SKU points back to
        // product 1, so the SKU is saved first and the product in a second SaveChanges.
        db.ProdutosECommerce.Add(new ProdutoECommerce { Id = 1, Nome = "Tinta Acrílica", PlataformaECommerceOid = 39215, SkuProdutoECommerceId = 11, DepartamentoECommerceId = 1, SubCategoriaECommerceId = 1, DataAtualizacaoCadastro = DateTime.Now });
        db.SaveChanges();

        var resultado = new ObterProdutoECommerce().Executar(new ObterProdutoECommerceInput { Id = 1 }, db);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        Assert.Equal("99999", resultado.Resultado.ProdutoECommerce.CodigoProdutoErp);
        Assert.Equal(0m, resultado.Resultado.ProdutoECommerce.PrecoVenda);
    }

    [Fact]
    public void ConverterProdutoECommerce_MedidasReaisDoSku_CadaUmaNoSeuCampo()
    {
        // Height, length and width each get a different value (40, 30, 20), so any swapped mapping
        // fails the tuple comparison.
        var produto = new ProdutoECommerce { Id = 1, Nome = "Tinta Acrílica", SkuProdutoECommerce = new SkuProdutoECommerce { Id = 11, AlturaReal = 40m, ComprimentoReal = 30m, LarguraReal = 20m } };

        var output = new ConversorProdutoECommerceOutput().Converter(produto, null);

        Assert.Equal((40m, 30m, 20m), (output.AlturaRealCm, output.ComprimentoRealCm, output.LarguraRealCm));
    }

    [Fact]
    public void CadastrarOferta_ParametroDeGruposDesligado_EhRecusada()
    {
        using var db = ContextoProdutos.Novo();

        // The input is also invalid in other ways (empty name, end date before start), yet the
        // expected message is the one about the off groups parameter; the context has no
        // parameters seeded.
        var resultado = new CadastrarOferta().Executar(new CadastrarOfertaInput
        {
            OidUsuario = 10, OidEmpresa = 100, OidFilialUsuario = 101, Nome = "", DataInicio = DateTime.Today, DataTermino = DateTime.Today.AddDays(-1)
        }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("[Utilizar grupos de produtos em oferta] está desligado", resultado.Erro.Mensagem);
    }

    [Fact]
    public void ObterEmbalagensTintas_DoSistemaTintometrico_ListaPorCodigo()
    {
        using var db = ContextoProdutos.Novo();
        // Two packages of the same tint system are inserted out of code order (3, then 1), and a
        // third belongs to another system, so the result must both filter and sort ascending by
        // code.
        db.EmbalagensTintas.Add(new EmbalagemTinta { CodigoEmbalagem = 3, NomeEmbalagem = "GALÃO 3,6L", SistemaTintometrico = 31800, CodigoEmbalagemExterno = "GL", Capacidade = 3.6m });
        db.EmbalagensTintas.Add(new EmbalagemTinta { CodigoEmbalagem = 1, NomeEmbalagem = "LATA 18L", SistemaTintometrico = 31800, CodigoEmbalagemExterno = "LT", Capacidade = 18m });
        db.EmbalagensTintas.Add(new EmbalagemTinta { CodigoEmbalagem = 2, NomeEmbalagem = "QUARTO", SistemaTintometrico = 31900, CodigoEmbalagemExterno = "QT", Capacidade = 0.9m });
        db.SaveChanges();

        var resultado = new ObterEmbalagensTintas().Executar(31800, db);

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        Assert.Equal(new int?[] { 1, 3 }, resultado.Resultado.DadosEmbalagem.Select(e => e.CodigoEmbalagem));
        // After sorting, the first item is code 1, the 18 L can.
        Assert.Equal(18m, resultado.Resultado.DadosEmbalagem[0].Capacidade);
    }

    [Fact]
    public void ObterEmbalagensTintas_SemSistemaTintometrico_DevolveErro()
    {
        using var db = ContextoProdutos.Novo();

        // A system value of 0 counts as not informed.
        var resultado = new ObterEmbalagensTintas().Executar(0, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("Oid Categoria Tintométrico deve ser informado", resultado.Erro.Mensagem);
    }

    /// <summary>
    /// The theory runs once with the SKU's own code and once with an empty code; both times the SKU
    /// must keep "00001" and "TA-18-BR" while its price goes from 10 to 12.
    /// </summary>
    [Theory]
    [InlineData("00001")]
    [InlineData("")]
    public void AtualizarProdutoECommerce_SemVariacaoPlataformaPorReferencia_MantemCodigoEReferenciaDoSku(string codigoProduto)
    {
        using var db = ContextoProdutos.Novo();
        db.PlataformasECommerce.Add(new PlataformaECommerce { Oid = 39215, Nome = "TRAY CORP", CategoriaPaiOid = 39215, ChaveReferenciaProduto = "R", IntegraProdutos = true, Desativado = false });
        db.ProdutosECommerce.Add(new ProdutoECommerce { Id = 1, Nome = "Tinta Acrílica", Referencia = "TA-18-BR", PlataformaECommerceOid = 39215, DataAtualizacaoCadastro = DateTime.Now });
        db.SkusProdutosECommerce.Add(new SkuProdutoECommerce { Id = 11, ProdutoECommerceId = 1, PlataformaECommerceOid = 39215, ProdutoSemVariacao = true, Nome = "18L Branco", Referencia = "TA-18-BR", CodigoProduto = "00001", Preco = 10m, DataAtualizacaoCadastro = DateTime.Now });
        db.SaveChanges();

        // The first argument is the id of the product being updated; only CodigoProduto and Preco
        // are sent in DadosProduto.
        var resultado = new CadastrarAtualizarProdutoECommerce().Executar(1, new CadastrarAtualizarProdutoECommerceInput { DadosProduto = new CadastrarAtualizarProdutoECommerceDadosInput { CodigoProduto = codigoProduto, Preco = 12m } }, db, new TransactionContext());

        Assert.True(resultado.Status == StatusOperacao.SUCESSO, resultado.Erro?.Mensagem);
        // Clearing the tracker makes Single read the row back from SQLite; otherwise EF Core hands
        // back the tracked instance, and the assertion would not show what was saved.
        db.ChangeTracker.Clear();
        var sku = db.SkusProdutosECommerce.Single(x => x.Id == 11);
        Assert.Equal(("00001", "TA-18-BR", 12m), (sku.CodigoProduto, sku.Referencia, sku.Preco));
    }
}
