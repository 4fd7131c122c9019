/*
 * Tests discount coupons and cashback against a SQLite context from ContextoProdutos.Novo, whose
 * logged-in user is 10. Coupon registration is checked mostly through _ExecutarValidacoes rather
 * than Executar. For those tests, branch 01 and products 00001 and 00002 are seeded first, and
 * conflicting coupons are inserted directly through EF along with their branch and product links.
 * Full Executar runs are used where a refusal is expected from the input alone. Cashback is
 * checked through an inclusion followed by an update, comparing the resulting balance.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.Cashback;
using Enterprise.UseCases.CupomDesconto;
using Enterprise.UseCases.CupomDesconto.Contratos;
using Enterprise.Utils;

namespace Enterprise.Tests.Produtos;

/// <summary>
/// Cupons de desconto e cashback: cadastro, uso e saldo, como os controllers chamam os casos de uso.
/// </summary>
[Collection("ambiente")]
public class CuponsECashbackTests
{
    /// <summary>
    /// Seeds branch 01 (oid 101, company 100, the same ids as ContextoProdutos' user) and the
    /// products 00001 and 00002 that the Cupom helper links to.
    /// </summary>
    private static void GravarFilialEProduto(EnterpriseDBContext db)
    {
        db.Filiais.Add(new Filial { Oid = 101, CodigoFilial = "01", Nome = "MATRIZ", EmpresaOid = 100 });
        db.Produtos.Add(new Produto { Codigo = "00001", Referencia = "REF1" });
        db.Produtos.Add(new Produto { Codigo = "00002", Referencia = "REF2" });
        db.SaveChanges();
    }

    /// <summary>
    /// Valid baseline coupon: 30 days of validity from today, branch 01 and both products. Tests
    /// derive invalid variants from it with a with-expression.
    /// </summary>
    private static CupomDescontoInput Cupom(string descricao) => new()
    {
        Descricao = descricao, TipoDesconto = 1, ValorDesconto = 10, ValidadeInicial = DateTime.Today, ValidadeFinal = DateTime.Today.AddDays(30),
        MaximoUtilizacao = 5, ValorMinimoVenda = 0, ClienteMais = "A", Filiais = new() { "01" }, Produtos = new() { "00001", "00002" }
    };

    // O cadastro grava o log de operações, cujo Oid vem de uma sequence do SQL Server (GerarOid, T-SQL):
    // no SQLite o caso de uso é seguido até as validações e a regra de produto já vinculado.
    [Fact]
    public void CadastrarCupom_ComFilialEProdutos_PassaNasValidacoes()
    {
        using var db = ContextoProdutos.Novo();
        GravarFilialEProduto(db);

        var validacao = new CadastrarCupomDesconto()._ExecutarValidacoes(Cupom("BLACKFRIDAY"), db);

        Assert.True(validacao.DadosValidos, validacao.Mensagem);
    }

    [Fact]
    public void CadastrarCupom_ProdutoJaEmOutroCupomDaMesmaValidadeEFilial_EhRecusado()
    {
        using var db = ContextoProdutos.Novo();
        GravarFilialEProduto(db);
        var existente = new Enterprise.Models.CupomDesconto
        {
            Descricao = "CUPOM1", TipoDesconto = 1, ValorDesconto = 5, ValidadeInicial = DateTime.Today, ValidadeFinal = DateTime.Today.AddDays(60),
            MaximoUtilizacao = 1, ClienteMais = "A", OidUsuario = 10, AtualizadoEm = DateTime.Now
        };
        // SaveChanges runs before the link rows are added so that existente.Id holds the stored
        // key they reference.
        db.Add(existente);
        db.SaveChanges();
        db.Add(new CupomDescontoFilial { IdCupomDesconto = existente.Id, CodigoFilial = "01" });
        db.Add(new CupomDescontoProduto { IdCupomDesconto = existente.Id, CodigoProduto = "00002" });
        db.SaveChanges();

        // The new coupon's 30 days fall inside the existing coupon's 60 for the same branch, and
        // only 00002 is shared, so the message must name 00002 but not 00001.
        var validacao = new CadastrarCupomDesconto()._ExecutarValidacoes(Cupom("CUPOM2"), db);

        Assert.False(validacao.DadosValidos);
        Assert.Contains("O produto [00002] já foi cadastrado em outro Cupom de Desconto", validacao.Mensagem);
        Assert.DoesNotContain("[00001]", validacao.Mensagem);
    }

    /// <summary>
    /// Same insertion as above, parameterized by validity period; it returns the saved coupon so
    /// its Id can drive an update.
    /// </summary>
    private static Enterprise.Models.CupomDesconto GravarCupomFilial01Produto00002(EnterpriseDBContext db, string descricao, DateTime inicio, DateTime fim)
    {
        var cupom = new Enterprise.Models.CupomDesconto
        {
            Descricao = descricao, TipoDesconto = 1, ValorDesconto = 5, ValidadeInicial = inicio, ValidadeFinal = fim,
            MaximoUtilizacao = 1, ClienteMais = "A", OidUsuario = 10, AtualizadoEm = DateTime.Now
        };
        db.Add(cupom);
        db.SaveChanges();
        db.Add(new CupomDescontoFilial { IdCupomDesconto = cupom.Id, CodigoFilial = "01" });
        db.Add(new CupomDescontoProduto { IdCupomDesconto = cupom.Id, CodigoProduto = "00002" });
        db.SaveChanges();
        return cupom;
    }

    // O outro cupom começa dentro da validade do novo (só parte dos períodos coincide).
    [Fact]
    public void CadastrarCupom_ProdutoEmOutroCupomComValidadeQueSeSobrepoe_EhRecusado()
    {
        using var db = ContextoProdutos.Novo();
        GravarFilialEProduto(db);
        // Existing coupon covers days 20–60 and the new one days 0–30, so they overlap on days
        // 20–30.
        GravarCupomFilial01Produto00002(db, "CUPOM1", DateTime.Today.AddDays(20), DateTime.Today.AddDays(60));

        var validacao = new CadastrarCupomDesconto()._ExecutarValidacoes(Cupom("CUPOM2"), db);

        Assert.False(validacao.DadosValidos);
        Assert.Contains("O produto [00002] já foi cadastrado em outro Cupom de Desconto", validacao.Mensagem);
    }

    // Alteração só da validade (sem filiais nem produtos): vale para as filiais e produtos que o cupom já tem.
    [Fact]
    public void AtualizarCupom_SoAValidade_SobrepondoOutroCupomDoMesmoProdutoEFilial_EhRecusada()
    {
        using var db = ContextoProdutos.Novo();
        GravarFilialEProduto(db);
        GravarCupomFilial01Produto00002(db, "CUPOM1", DateTime.Today, DateTime.Today.AddDays(10));
        // CUPOM1 covers days 0–10 and CUPOM2 days 20–30, so they start with no overlap.
        var cupom = GravarCupomFilial01Produto00002(db, "CUPOM2", DateTime.Today.AddDays(20), DateTime.Today.AddDays(30));

        // Moving CUPOM2's start to day 5 makes it 5–30, which overlaps CUPOM1 on days 5–10. The
        // input carries only ValidadeInicial, so the check uses CUPOM2's stored branch and product
        // links.
        var validacao = new AtualizarCupomDesconto()._ExecutarValidacoes(cupom.Id, new CupomDescontoInput { ValidadeInicial = DateTime.Today.AddDays(5) }, db);

        Assert.False(validacao.DadosValidos);
        Assert.Contains("Um dos produtos já foi cadastrado em outro Cupom de Desconto", validacao.Mensagem);
    }

    /// <summary>
    /// Each row breaks one field: an empty description, a discount type of 4, and a ClienteMais
    /// value of Z.
    /// </summary>
    [Theory]
    [InlineData("", 1, "A", "Campo 'Descricao' é obrigatório.")]
    [InlineData("X", 4, "A", "Tipo desconto deve ser 1, 2 ou 3.")]
    [InlineData("X", 1, "Z", "ClienteMais deve ser S, N ou A.")]
    public void CadastrarCupom_CampoInvalido_DevolveErro(string descricao, int tipo, string clienteMais, string mensagem)
    {
        using var db = ContextoProdutos.Novo();
        // Branch 99 is never seeded; the assertion only requires that the field's message is
        // included.
        var dados = Cupom(descricao) with { TipoDesconto = tipo, ClienteMais = clienteMais, Filiais = new() { "99" } };

        // Executar receives the acting user id (10) separately from the context.
        var resultado = new CadastrarCupomDesconto().Executar(dados, 10, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    /// <summary>
    /// Empty input, a wrong length, and an 11-digit CPF made of repeated digits, each with its own
    /// message.
    /// </summary>
    [Theory]
    [InlineData("", "É obrigatório informar o CPF/CNPJ.")]
    [InlineData("123", "inválido (número de caracteres inconsistente)")]
    [InlineData("11111111111", "CPF [11111111111] inválido.")]
    public void UtilizarCupom_CpfCnpjInvalido_DevolveErro(string cpfCnpj, string mensagem)
    {
        using var db = ContextoProdutos.Novo();

        var resultado = new UtilizarCupomDesconto().Executar(new UtilizarCupomDescontoInput
        {
            CpfCnpj = cpfCnpj, IdCupomDesconto = 1, ReferenciasProdutos = new() { "REF1" }, CodigoFilialVenda = "01",
            TotalMercadorias = 100, ValorTotalDesconto = 10, NumeroPedidoEcommerce = "PED-1"
        }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Fact]
    public void Cashback_IncluirEAtualizar_MantemSaldoEDetalhes()
    {
        using var db = ContextoProdutos.Novo();
        // Client 500 must exist as a Pessoa; the unknown-client test relies on 999 not existing.
        db.Pessoas.Add(new Pessoa { Oid = 500, Nome = "CLIENTE", Identificador = "52998224725" });
        db.SaveChanges();

        var inclusao = new AtualizarCadastrarCashback().Executar(new AtualizarCadastrarCashbackInput
        { OidCliente = 500, Operacao = Operacao.INCLUSAO, OidUsuario = 10, Valor = 50m, Validade = DateTime.Today.AddDays(10) }, db, new TransactionContext());
        // The inclusion adds 50 with a validity date; this update passes -20 and no validity,
        // leaving 50 - 20 = 30 as the balance asserted below.
        var reducao = new AtualizarCadastrarCashback().Executar(new AtualizarCadastrarCashbackInput
        { OidCliente = 500, Operacao = Operacao.ATUALIZACAO, OidUsuario = 10, Valor = -20m }, db, new TransactionContext());

        // The error message is the assertion's text, so a failure shows why the use case refused.
        Assert.True(inclusao.Status == StatusOperacao.SUCESSO, inclusao.Erro?.Mensagem);
        Assert.True(reducao.Status == StatusOperacao.SUCESSO, reducao.Erro?.Mensagem);
        Assert.Equal(30m, reducao.Resultado.ControleCashback.Saldo);

        // The detailed listing is only checked for a success status.
        var lista = new ListarCashback().Executar(new ListarCashbackInput { OidCliente = 500, ExibirDetalhe = true }, db);
        Assert.Equal(StatusOperacao.SUCESSO, lista.Status);
    }

    /// <summary>
    /// With 0 the value message is expected; with 10 the value is acceptable and the message for
    /// unknown client 999 is expected.
    /// </summary>
    [Theory]
    [InlineData(0, "Valor deve ser maior que zero.")]
    [InlineData(10, "Cliente [999] não cadastrado.")]
    public void Cashback_InclusaoComValorInvalidoOuClienteDesconhecido_DevolveErro(decimal valor, string mensagem)
    {
        using var db = ContextoProdutos.Novo();

        var resultado = new AtualizarCadastrarCashback().Executar(new AtualizarCadastrarCashbackInput
        { OidCliente = 999, Operacao = Operacao.INCLUSAO, OidUsuario = 10, Valor = valor, Validade = DateTime.Today }, db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }
}
