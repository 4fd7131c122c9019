/*
 * Exercises the synthetic pending-purchases dataset without running its query. A nested subclass
 * surfaces the dataset's protected steps so each test can call them directly. The validation
 * theory checks that a missing or inverted period is refused with code E000A. The filter test
 * validates, then initializes, then reads the formatted parameters and the WHERE and ORDER BY
 * text. The grouping test feeds hand-built rows and checks the summed quantities.
 */
using System.Reflection;
using Enterprise.Datasets.Compras.ComprasPendentes;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Utils;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Família compras (R0008, compras pendentes sintético): validação dos filtros, texto SQL montado
/// e totais do sintético sobre linhas que o teste fornece (a consulta em si é T-SQL e não roda no SQLite).
/// </summary>
[Collection("ambiente")]
public class ComprasPendentesDataSetTests
{
    /// <summary>Expõe as etapas protegidas do dataset como o Carregar() as chama.</summary>
    private sealed class ComprasPendentesDeTeste : ComprasPendentesSinteticoDataSet
    {
        /// <summary>
        /// Builds the dataset from the test's filters, with null as the first base argument and
        /// immutable parameters naming user 1.
        /// </summary>
        public ComprasPendentesDeTeste(FiltrosRelatorioR0008 filtros)
            : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }

        /// <summary>
        /// Returns false and fills the error when a filter rule fails; the theory reads CodigoErro
        /// and Mensagem from it.
        /// </summary>
        public bool Validar(out ErroSistema erro) => _ExecutarValidacoes(out erro);

        /// <summary>
        /// The Parametro* properties are only asserted after this call, because this is the step
        /// that fills them from the filters.
        /// </summary>
        public void Inicializar()
        {
            _InicializaFiltros();
            _InicializaParametros();
        }

        /// <summary>
        /// Looks up the named non-public instance method on ComprasPendentesDataSet, not on the
        /// derived synthetic class, invokes it with no arguments and casts the result to string. A
        /// misspelt name makes GetMethod return null, and the null-forgiving Invoke then throws
        /// NullReferenceException.
        /// </summary>
        public string Sql(string metodo) =>
            (string)typeof(ComprasPendentesDataSet).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(this, null)!;

        /// <summary>
        /// Hands the rows straight to the grouping step, with no database, so the grouped result
        /// ends up in Dados.
        /// </summary>
        public void Agrupar(List<ObjetoFinalComprasPendente> linhas) => CarregarDadosDeRetornoDoDataSet(linhas);
    }

    /// <summary>
    /// Each case leaves out one bound or swaps them. All three share code E000A, and only the
    /// message text differs.
    /// </summary>
    [Theory]
    [InlineData(null, "2026-12-31", "Informe a Data Inicial.")]
    [InlineData("2026-12-01", null, "Informe a Data Final.")]
    [InlineData("2026-12-31", "2026-12-01", "Data de Período inválido.")]
    public void Validacoes_PeriodoIncompletoOuInvertido_Recusa(string inicial, string final, string mensagem)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        var dataset = new ComprasPendentesDeTeste(new FiltrosRelatorioR0008
        {
            DataInicial = inicial == null ? null : DateTime.Parse(inicial),
            DataFinal = final == null ? null : DateTime.Parse(final)
        });

        Assert.False(dataset.Validar(out var erro));
        Assert.Equal("E000A", erro.CodigoErro);
        // Contains rather than Equal, so the error message may carry text around the expected
        // phrase.
        Assert.Contains(mensagem, erro.Mensagem);
    }

    [Fact]
    public void Filtros_MontamParametrosEClausulasSql()
    {
        var dataset = new ComprasPendentesDeTeste(new FiltrosRelatorioR0008
        {
            DataInicial = new DateTime(2026, 12, 1),
            DataFinal = new DateTime(2026, 12, 31),
            ConsiderarPedidosDeTransferencia = "N",
            OrdemRelatorio = "1"
        });

        Assert.True(dataset.Validar(out _));
        dataset.Inicializar();

        Assert.Equal("01/12/2026 até 31/12/2026", dataset.ParametroPeriodo);
        Assert.Equal("Não", dataset.ParametroListaFiliais);
        Assert.Equal("Fornecedor, Produto, Data venda e Data Previsão de entrega", dataset.ParametroOrdemRelatorio);

        string where = dataset.Sql("ClausulaWhere");
        // With transfers set to "N", the WHERE excludes PED.TPO values starting with 9. No branch
        // filter is given, so ITC.FILIAL must not appear.
        Assert.Contains("PED.TPO NOT LIKE '9%'", where);
        Assert.Contains("VEN.DTVEN", where);
        Assert.DoesNotContain("ITC.FILIAL", where);
        // Order option "1" maps to supplier name, product description, sale date and expected
        // delivery date, the same order the parameter text above describes.
        Assert.Contains("ORDER BY NOMEFOR, DESCR, VEN.DTVEN, PED.DTPREVENT", dataset.Sql("ClausulaOrdenacao"));
    }

    [Fact]
    public void Sintetico_SomaAQuantidadeAComprarPorProdutoEFornecedor()
    {
        // Empty filters are enough here, since only the grouping step runs.
        var dataset = new ComprasPendentesDeTeste(new FiltrosRelatorioR0008());
        var linhas = new List<ComprasPendentesDataSet.ObjetoFinalComprasPendente>
        {
            new() { CodigoProduto = "00001", DescricaoProduto = "TINTA", NomeFornecedor = "FORN A", BloqueiaDesdobramento = "Sim", QuantidadeComprar = 2 },
            new() { CodigoProduto = "00001", DescricaoProduto = "TINTA", NomeFornecedor = "FORN A", BloqueiaDesdobramento = "Sim", QuantidadeComprar = 3.5m },
            new() { CodigoProduto = "00002", DescricaoProduto = "ROLO", NomeFornecedor = "FORN A", BloqueiaDesdobramento = "Não", QuantidadeComprar = 1 },
        };

        // Product 00001 appears twice with the same supplier and flag, so its rows merge: 2 + 3.5
        // = 5.5. Product 00002 stays alone at 1, giving two lines in all.
        dataset.Agrupar(linhas);

        // IsType checks the exact runtime type, so Dados must hold the synthetic row list and not
        // the detailed rows that went in.
        var dados = Assert.IsType<List<ComprasPendentesSinteticoDataSet.ObjetoFinalComprasPendenteSintetico>>(dataset.Dados);
        Assert.Equal(2, dados.Count);
        Assert.Equal(5.5m, dados.Single(d => d.CodigoProduto == "00001").QuantidadeComprar);
        Assert.Equal(1m, dados.Single(d => d.CodigoProduto == "00002").QuantidadeComprar);
    }
}
