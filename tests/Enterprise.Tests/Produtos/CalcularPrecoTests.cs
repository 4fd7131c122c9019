/*
 * Drives CalcularPrecos.Executar with hand-built composition lists over a SQLite context and
 * checks each stage of the price build-up. The happy-path tests first write and save the
 * TipoPesquisa rows that their compositions reference by oid. The IPI entry uses the predefined
 * ALIQUOTA_IPI oid and is not written by the test. The validation tests use an empty database and
 * expect StatusOperacao.ERRO together with a specific message.
 */
using Enterprise.Oids;
using Enterprise.UseCases.CalcularPreco;
using Enterprise.Utils;

namespace Enterprise.Tests.Produtos;

/// <summary>
/// Cálculo de preço (CalcularPrecos): as quatro etapas da composição, sobre o SQLite (tipos de pesquisa gravados pelo teste).
/// </summary>
[Collection("ambiente")]
public class CalcularPrecoTests
{
    /// <summary>
    /// Oids of the search types this file writes; the cascade test reuses DESPESA_VENDA under the
    /// name 'Desconto 2', so these constant names only describe the first test.
    /// </summary>
    private const int DESCONTO_FORNECEDOR = 200001;
    private const int DESPESA_VENDA = 200002;
    private const int MARGEM = 200003;

    /// <summary>
    /// Adds one percentage-based TipoPesquisa: sinal is its sign category, calculadoSobre is stored
    /// as TipoOid and selects the price stage it applies to, and cascata sets whether successive
    /// discounts compound. It does not save, so callers add every type and then call SaveChanges
    /// once.
    /// </summary>
    private static void GravarTipoPesquisa(EnterpriseDBContext db, int oid, string nome, int sinal, int calculadoSobre, bool cascata = false)
    {
        db.TiposPesquisa.Add(new TipoPesquisa
        {
            Oid = oid, Nome = nome, Codigo = oid.ToString(), SinalOid = sinal, TipoOid = calculadoSobre,
            OidCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL, OidBaseCalculo = 7, Cascata = cascata
        });
    }

    [Fact]
    public void CalcularPreco_DescontoIpiDespesaEMargem_PassaPelasQuatroEtapas()
    {
        using var db = ContextoProdutos.Novo();
        GravarTipoPesquisa(db, DESCONTO_FORNECEDOR, "Desconto fornecedor", Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL, Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_LISTA);
        GravarTipoPesquisa(db, DESPESA_VENDA, "Despesas de venda", Oid.Categoria.TipoPesquisa.Sinal.DESPESA_INCLUSA, Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_CUSTO);
        GravarTipoPesquisa(db, MARGEM, "Margem", Oid.Categoria.TipoPesquisa.Sinal.DESPESA_INCLUSA, Oid.Categoria.TipoPesquisa.CalculadoSobre.MARGEM_ZERO);
        db.SaveChanges();

        var percentual = Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;
        var resultado = new CalcularPrecos().Executar(new CalcularPrecosInput
        {
            PrecoInicial = 100m,
            CodigoProduto = "00001",
            CodigoFilial = "01",
            Composicoes = new List<ItemComposicao>
            {
                new() { OidTipoPesquisa = DESCONTO_FORNECEDOR, Valor = 10, OidCalculo = percentual },
                new() { OidTipoPesquisa = Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI, Valor = 10, OidCalculo = percentual },
                new() { OidTipoPesquisa = DESPESA_VENDA, Valor = 20, OidCalculo = percentual },
                new() { OidTipoPesquisa = MARGEM, Valor = 50, OidCalculo = percentual },
            }
        }, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        var preco = resultado.Resultado;
        Assert.Equal(90m, preco.PrecoNFCompra);          // 100 - 10%
        // With a single discount, the accumulated cascade percentage is just that discount's 10.
        Assert.Equal(10m, preco.PercDescontoEmCascata);
        Assert.Equal(99m, preco.PrecoCusto);             // 90 + IPI 10%
        Assert.Equal(123.75m, preco.PrecoMargemZero);    // 99 / (1 - 20%)
        Assert.Equal(185.625m, preco.PrecoVenda);        // 123,75 + 50%
        // The IPI composition records its absolute amount: 10% applied to the discounted 90 gives
        // 9.
        Assert.Equal(9m, preco.ComposicoesCalculadas.Single(c => c.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI).ValorCalculado);
        // Only checks that the cost-stage log was written, not its wording.
        Assert.False(string.IsNullOrEmpty(preco.MemoriaCalculo.LogPrecoCusto));
    }

    [Fact]
    public void CalcularPreco_DescontosEmCascata_IncidemSobreOValorJaDescontado()
    {
        using var db = ContextoProdutos.Novo();
        GravarTipoPesquisa(db, DESCONTO_FORNECEDOR, "Desconto 1", Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL, Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_LISTA, cascata: true);
        GravarTipoPesquisa(db, DESPESA_VENDA, "Desconto 2", Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL, Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_LISTA, cascata: true);
        db.SaveChanges();

        var percentual = Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;
        var resultado = new CalcularPrecos().Executar(new CalcularPrecosInput
        {
            PrecoInicial = 200m, CodigoProduto = "00001", CodigoFilial = "01",
            Composicoes = new List<ItemComposicao>
            {
                new() { OidTipoPesquisa = DESCONTO_FORNECEDOR, Valor = 10, OidCalculo = percentual },
                new() { OidTipoPesquisa = DESPESA_VENDA, Valor = 10, OidCalculo = percentual },
            }
        }, db);

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.Equal(162m, resultado.Resultado.PrecoNFCompra);   // 200 - 10% = 180; 180 - 10% = 162
        // 162 is 81% of 200, so the effective combined discount is 19%, not the 20% a plain sum
        // would give.
        Assert.Equal(19m, resultado.Resultado.PercDescontoEmCascata);
    }

    /// <summary>
    /// Each row breaks one field: a negative price, an empty product code, and a whitespace-only
    /// branch code, so a blank string also counts as empty.
    /// </summary>
    [Theory]
    [InlineData(-1, "00001", "01", "PrecoInicial não pode ser negativo.")]
    [InlineData(10, "", "01", "CodigoProduto não pode ser vazio.")]
    [InlineData(10, "00001", " ", "CodigoFilial não pode ser vazio.")]
    public void CalcularPreco_DadosInvalidos_DevolveErroDeValidacao(decimal preco, string produto, string filial, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        // These tests use a plain context with no logged-in user accessor, unlike
        // ContextoProdutos.Novo.
        using var db = new ObterDBContext().Obter();

        var resultado = new CalcularPrecos().Executar(new CalcularPrecosInput { PrecoInicial = preco, CodigoProduto = produto, CodigoFilial = filial }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    [Fact]
    public void CalcularPreco_PesquisaSemCarregador_EhRecusada()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // Setting OidPesquisa requests compositions from a stored search; with no loader supplied,
        // an error naming CarregarComposicaoPorPesquisa is expected.
        var resultado = new CalcularPrecos().Executar(new CalcularPrecosInput { PrecoInicial = 10, CodigoProduto = "1", CodigoFilial = "01", OidPesquisa = 5000 }, db);

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains("CarregarComposicaoPorPesquisa", resultado.Erro.Mensagem);
    }
}
