/*
 * Tests report datasets without a database or renderer: each dataset gets null as its first
 * constructor argument and a ParametrosImutaveis holding only OidUsuario. Protected steps are
 * reached in two ways: through small sealed subclasses that make validation, filter and parameter
 * setup, SQL building and row shaping public, or through Chamar, which calls private members by
 * reflection. Filters are always set up before SQL is built or rows are shaped, because those
 * later steps read the state that setup leaves. The assertions check error code E000A with its
 * message, fragments of the generated SQL, and totals worked out from rows the test builds by
 * hand.
 */
using System.Reflection;
using Enterprise.Datasets.Comissao.Produto;
using Enterprise.Datasets.Compras.PedidosCompras;
using Enterprise.Datasets.ContaPagar;
using Enterprise.Datasets.ContaReceber;
using Enterprise.Datasets.Estoque.ValorTotalDoEstoque;
using Enterprise.Datasets.Lib;
using Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;
using Enterprise.Datasets.LivroFiscal.RegistroDeSaida;
using Enterprise.Datasets.Saida.DiarioDeSaida;
using Enterprise.Datasets.Venda.PedidosDeVenda;
using Enterprise.Datasets.Venda.ResumoDeSaida;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Relatórios Jasper (POST /api/relatorios/R00xx), família por família: o que o dataset monta antes do T-SQL e do
/// renderizador (validação dos filtros, texto SQL, linhas e totais sobre linhas que o teste fornece).
/// </summary>
[Collection("ambiente")]
public class RelatoriosPorFamiliaTests
{
    /// <summary>
    /// GetMethod searches only the given type, so a private member inherited from a base class
    /// needs that base type passed in. A method that is renamed, or that has overloads, makes this
    /// throw (NullReferenceException or AmbiguousMatchException), and a void method returns null
    /// despite the `!`.
    /// </summary>
    private static object Chamar(object alvo, Type tipo, string metodo, params object[] argumentos) =>
        tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!.Invoke(alvo, argumentos)!;

    // ---------- estoque: R0029 valor total do estoque ----------

    private sealed class ValorTotalDoEstoqueDeTeste : ValorTotalDoEstoqueDataSet
    {
        public ValorTotalDoEstoqueDeTeste(FiltrosRelatorioR0029 filtros) : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }
        public bool Validar(out ErroSistema erro) => _ExecutarValidacoes(out erro);
        /// <summary>
        /// Filters are set up first, then parameters; Sql and AgruparLinhas are only called after
        /// this.
        /// </summary>
        public void Inicializar() { _InicializaFiltros(); _InicializaParametros(); }
        public string Sql() => MontarConsulta();
        public List<ObjetoFinalValorTotalDoEstoque> AgruparLinhas(List<ProdutoEstoque> produtos) => Agrupar(produtos);
    }

    /// <summary>
    /// The rows, in order: the start date is after the end date; type 3 is neither by class nor by
    /// supplier; level 0 for a by-class report; the unknown condition "!!" with type 2, where level
    /// 0 raises no error.
    /// </summary>
    [Theory]
    [InlineData("2026-12-31", "2026-12-01", 1, 1, null, "Data de Período inválido.")]
    [InlineData(null, null, 3, 1, null, "Informe se o relatório é por classe ou por fornecedor.")]
    [InlineData(null, null, 1, 0, null, "Informe o nível da estrutura de classes.")]
    [InlineData(null, null, 2, 0, "!!", "Condição do saldo em estoque inválida.")]
    public void Estoque_R0029_FiltrosInvalidos_Recusa(string inicial, string final, int tipo, int nivel, string condicao, string mensagem)
    {
        // Null strings give null dates, so rows with no period skip the date check.
        var dataset = new ValorTotalDoEstoqueDeTeste(new FiltrosRelatorioR0029
        {
            DataInicial = inicial == null ? null : DateTime.Parse(inicial),
            DataFinal = final == null ? null : DateTime.Parse(final),
            PorClasseOuFornecedor = (ValorTotalDoEstoqueDataSet.TipoRelatorioValotTotalDeEstoque)tipo,
            NivelEstruturaClasses = nivel,
            CondicaoFiltroSaldoEmEstoque = condicao
        });

        Assert.False(dataset.Validar(out var erro));
        // Every failure shares code E000A and differs only in its message.
        Assert.Equal("E000A", erro.CodigoErro);
        Assert.Equal(mensagem, erro.Mensagem);
    }

    [Fact]
    public void Estoque_R0029_PorClasse_SomaCustoVendaEVendidoNoNivelPedido()
    {
        var dataset = new ValorTotalDoEstoqueDeTeste(new FiltrosRelatorioR0029
        {
            DataInicial = new DateTime(2026, 12, 1),
            DataFinal = new DateTime(2026, 12, 31),
            PorClasseOuFornecedor = ValorTotalDoEstoqueDataSet.TipoRelatorioValotTotalDeEstoque.PorClasse,
            NivelEstruturaClasses = 1,
            CondicaoFiltroSaldoEmEstoque = ">",
            SaldoEmEstoque = 0,
            PrecoVendaAtualParaCalculoTotalVendido = "S"
        });
        Assert.True(dataset.Validar(out _));
        dataset.Inicializar();

        // The SQL must hold the emission-date lower bound, the stock condition built from ">" and
        // 0, and a clause that keeps products with either stock or sales.
        string sql = dataset.Sql();
        Assert.Contains("NF.DTEMIS >=", sql);
        Assert.Contains("ISNULL(EST.QUANTIDADE, 0) > 0", sql);
        Assert.Contains("(ISNULL(EST.QUANTIDADE, 0) <> 0 OR ISNULL(VEN.QUANTIDADEVENDIDA, 0) <> 0)", sql);
        Assert.Equal("Por classe (nível 1)", dataset.ParametroAgrupamento);

        // Level 1 groups by the first class level: "0102" falls under "01" with "01", and "02"
        // forms its own group.
        var grupos = dataset.AgruparLinhas(new List<ValorTotalDoEstoqueDataSet.ProdutoEstoque>
        {
            new() { CodigoProduto = "A", Classe = "01", NomeClasse = "TINTAS", Quantidade = 10, PrecoCompra = 5, PrecoVenda = 8, QuantidadeVendida = 2, ValorVendido = 15 },
            new() { CodigoProduto = "B", Classe = "0102", NomeClasse = "ESMALTES", Quantidade = 4, PrecoCompra = 2.5m, PrecoVenda = 4, QuantidadeVendida = 1, ValorVendido = 3 },
            new() { CodigoProduto = "C", Classe = "02", NomeClasse = "PINCEIS", Quantidade = 5, PrecoCompra = 2, PrecoVenda = 3, QuantidadeVendida = 0, ValorVendido = 0 }
        });

        Assert.Equal(new[] { "01", "02" }, grupos.Select(g => g.Codigo));
        var tintas = grupos[0];
        Assert.Equal("TINTAS", tintas.Descricao);
        Assert.Equal(2, tintas.QuantidadeProdutos);
        Assert.Equal(60m, tintas.ValorCusto);          // 10×5 + 4×2,5
        Assert.Equal(96m, tintas.ValorVenda);          // 10×8 + 4×4
        Assert.Equal(20m, tintas.TotalVendido);        // preço atual: 2×8 + 1×4
        // Total cost adds every group: 60 for "01" plus 5×2 = 10 for "02" gives 70.
        Assert.Equal(70m, dataset.TotalValorCusto);
        // 60 / 70 × 100 = 85.714…, shown with two decimals as 85.71.
        Assert.Equal(85.71m, tintas.PercentualSobreTotal);
    }

    /// <summary>
    /// With mask "99.99" and class "01", "&gt;" becomes "&gt;= '02'". A plain "&gt; '01'" would
    /// still match "0102", since that string sorts after "01", and so would pull in the subclasses
    /// of 01.
    /// </summary>
    [Theory]
    [InlineData(">=", "P.CLASPROD >= '01'")]
    [InlineData(">", "P.CLASPROD >= '02'")]
    public void Estoque_FiltroClasseSintetica_MaiorOuMaiorIgual_IncluiAsClassesSeguintes(string operador, string esperado)
    {
        var filtro = new FiltroClasse(operador, "01", new MascaraClasseProduto("99.99"));

        Assert.Equal(esperado, filtro.ToSqlWhere("P.CLASPROD"));
    }

    // ---------- compras: R001E pedidos de compras ----------

    [Fact]
    public void Compras_R001E_SemFilial_NaoFiltraFilialVazia_EEmAbertoDescontaCancelado()
    {
        var dataset = new PedidosComprasDataSet(null, new PedidosComprasDataSet.FiltrosPedidosCompras
        {
            TipoDeRelatorioPedidosCompras = PedidosComprasDataSet.EnumTipoDeRelatorioPedidosCompras.Analitico,
            SituacaoDoItem = "EM ABERTO"
        }, new ParametrosImutaveis { OidUsuario = 1 }, PedidosComprasDataSet.EnumTipoDeRelatorioPedidosCompras.Analitico);
        // ClausulaWhere reads the state this setup leaves, so it must run first.
        Chamar(dataset, typeof(PedidosComprasDataSet), "_InicializaFiltros");

        var where = (string)Chamar(dataset, typeof(PedidosComprasDataSet), "ClausulaWhere");

        // With no filial list, no predicate on PD.FILIAL is added at all.
        Assert.DoesNotContain("PD.FILIAL", where);
        // An item is open while ordered − received − cancelled is above 0; for example, 10
        // ordered, 6 received and 4 cancelled gives 0, so that item is left out.
        Assert.Contains("IT.QUANT - IT.QUANTREC - IT.QUANTCAN > 0", where);
    }

    // ---------- fiscal: R0018 registro de entradas ----------

    private sealed class RegistroDeEntradaDeTeste : RegistroDeEntradaDataSet
    {
        public RegistroDeEntradaDeTeste(FiltrosRelatorioR0018 filtros) : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }
        public bool Validar(out ErroSistema erro) => _ExecutarValidacoes(out erro);
        public void Inicializar() { _InicializaFiltros(); _InicializaParametros(); }
        public string Sql() => MontarConsulta();
        public void Linhas(List<Dictionary<string, string>> linhas) => MontarLinhas(linhas);
    }

    /// <summary>
    /// The row uses the column names MontarLinhas reads. Only order number, note, CFOP, state,
    /// accounting value, ICMS base and ICMS vary; the rate is fixed at 12 and IPI at 10.
    /// </summary>
    private static Dictionary<string, string> LinhaEntrada(string numOrd, string nota, string cfop, string estado, string contabil, string baseIcms, string icms) => new()
    {
        ["NF_NUMORD"] = numOrd, ["NF_NUMNOTA"] = nota, ["NF_SERIE"] = "1", ["NF_ESPDOC"] = "NFE", ["NF_DTCHEG"] = "2026-12-05", ["NF_DTEMIS"] = "2026-12-03",
        ["NF_CODFOR"] = "901", ["NF_ESTADO"] = estado, ["NF_VALCONTAB"] = contabil, ["CFO"] = cfop, ["BASEICM"] = baseIcms, ["ALQICM"] = "12",
        ["VALICM"] = icms, ["VALSEMICM"] = "0", ["OUTRICM"] = "0", ["VALIPI"] = "10", ["NF_DTCANCEL"] = ""
    };

    [Fact]
    public void Fiscal_R0018_ValorContabilUmaVezPorNota_EResumoPorCfop()
    {
        var dataset = new RegistroDeEntradaDeTeste(new FiltrosRelatorioR0018
        {
            CodigoFilial = "01", DataInicial = new DateTime(2026, 12, 1), DataFinal = new DateTime(2026, 12, 31), Modelo = 1,
            Cfop = "1102", ImprimirResumoDeIcmsPorCfop = "S", ImprimirIpiEmOutrosIcms = "S", ImprimirUfDaNotaFiscal = "S"
        });
        Assert.True(dataset.Validar(out _));
        dataset.Inicializar();

        string sql = dataset.Sql();
        Assert.Contains("FROM NFENTRACAD N", sql);
        Assert.Contains("N.FILIAL = '01'", sql);
        Assert.Contains("C.CFO = '1102'", sql);
        Assert.Contains("N.ATUALIZ = 1 AND N.DTCANCEL IS NULL", sql);

        // The first two rows share NF_NUMORD "10" (one note split over two CFOPs); the third row
        // is another note.
        dataset.Linhas(new List<Dictionary<string, string>>
        {
            LinhaEntrada("10", "500", "1102", "SP", "1000", "800", "96"),
            LinhaEntrada("10", "500", "1403", "SP", "1000", "200", "24"),
            LinhaEntrada("11", "501", "1102", "PR", "300", "300", "36")
        });

        // Note 10's accounting value of 1000 sits on its first row only, and its second row gets
        // 0, so summing the column counts it once: 1000 + 300 = 1300.
        Assert.Equal(new[] { 1000m, 0m, 300m }, Enumerable.Range(0, 3).Select(dataset.ValorContabil.GetBySeqIndex));
        Assert.Equal(new[] { 10m, 10m, 10m }, Enumerable.Range(0, 3).Select(dataset.OutroIcms.GetBySeqIndex));   // IPI em outras de ICMS
        // The CFOP 1102 summary takes rows one and three: accounting value 1000 + 300 = 1300, ICMS
        // 96 + 36 = 132; the 1403 row stays out.
        var cfop1102 = dataset.ResumoDeIcmsPorCfop.Single(r => r.Codigo == "1102");
        Assert.Equal(1300m, cfop1102.ValorContabil);
        Assert.Equal(132m, cfop1102.ValorImposto);
        // Only the per-CFOP summary was requested, so no per-state summary is built.
        Assert.Null(dataset.ResumoDeIcmsPorEstado);
    }

    [Fact]
    public void Fiscal_R0018_SemFilial_Recusa()
    {
        // CodigoFilial is left unset; the dates alone do not pass validation.
        var dataset = new RegistroDeEntradaDeTeste(new FiltrosRelatorioR0018 { DataInicial = DateTime.Today, DataFinal = DateTime.Today });

        Assert.False(dataset.Validar(out var erro));
        Assert.Equal("Filial deve ser informada.", erro.Mensagem);
    }

    // ---------- fiscal: R0017 registro de saídas ----------

    [Fact]
    public void Fiscal_R0017_StSemAOpcaoNaoVaiParaOutras_ELinhasCopiadasSemValoresDeIcms()
    {
        var dataset = new RegistroDeSaidaDataSet(null, new FiltrosRelatorioR0017
        {
            ImprimirUfDaNotaFiscal = "N", ImprimirReducaoZ = "S", ConsiderarStDestacadoEmOutrasDeIcms = "N"
        }, new ParametrosImutaveis { OidUsuario = 1 });
        Chamar(dataset, typeof(RegistroDeSaidaDataSet), "_InicializaFiltros");

        var nota = new Dictionary<string, string>
        {
            ["NF_NUMNOTA"] = "700", ["NF_TPO"] = "2", ["NF_CODCLIE"] = "901", ["NF_ESTADO"] = "SP", ["NF_SITUACAONFE"] = "S", ["NF_DTCANCEL"] = "",
            ["NF_FAT"] = "0", ["NF_FLAGEMIT"] = "1", ["NF_ESPDOC"] = "NFE", ["MODELONF"] = "55", ["OBS_TIPO"] = "", ["OBS_OBSERVACAO"] = "",
            ["BASEICM"] = "100", ["BASEICM2"] = "40", ["VALICM"] = "18", ["VALSEMICM"] = "0", ["ISENTOICMOUTRAS"] = "5", ["OUTRICM"] = "0", ["OBSVALSUBSTRI"] = "7",
            ["BASEIPI"] = "100", ["VALIPI"] = "10", ["VALSEMIPI"] = "0", ["OUTRIPI"] = "0", ["VALICM5"] = "3"
        };

        // One note row comes back as three rows, tagged ICMS, IPI and a second ICMS.
        var linhas = (List<Dictionary<string, string>>)Chamar(dataset, typeof(RegistroDeSaidaDataSet), "AjustarListaDeRegistros", new List<Dictionary<string, string>> { nota });

        Assert.Equal(new[] { "ICMS", "IPI", "ICMS" }, linhas.Select(l => l["TIPOIMPOSTO"]));
        // With ConsiderarStDestacadoEmOutrasDeIcms "N", the 7 in OBSVALSUBSTRI does not move into
        // OUTRICM, which stays at 0.
        Assert.Equal(0m, Convert.ToDecimal(linhas[0]["OUTRICM"]));
        // The IPI row has its ICMS base, ICMS value and exempt/other amounts set to 0.
        Assert.All(new[] { "BASEICM", "VALICM", "ISENTOICMOUTRAS" }, c => Assert.Equal(0m, Convert.ToDecimal(linhas[1][c])));
        // as linhas copiadas (IPI e ICMS 5) não levam a segunda base nem as outras de ICMS da nota
        Assert.All(linhas.Skip(1), l => Assert.Equal((0m, 0m), (Convert.ToDecimal(l["BASEICM2"]), Convert.ToDecimal(l["ISENTOICMOUTRAS"]))));
    }

    // ---------- saídas: R0039 diário de saída por item ----------

    [Fact]
    public void Saida_R0039_ValorUnitario_DivideODescontoDaLinhaPelaQuantidade()
    {
        var dataset = new DiarioDeSaidaPorItemDataSet(null, new FiltrosRelatorioR0039(), new ParametrosImutaveis { OidUsuario = 1 });
        var linha = new Dictionary<string, object> { ["Preco"] = 10m, ["Quant"] = 4m, ["ValDesc"] = 4m, ["Desconto"] = 0m, ["ValContab"] = 36m };

        // The unit price is Preco − ValDesc / Quant = 10 − 4/4 = 9, which agrees with ValContab 36
        // = 9 × 4.
        Assert.Equal(9m, (decimal)Chamar(dataset, typeof(DiarioDeSaidaPorItemDataSet), "CalcularPreco", linha, "Unitario"));
    }

    // ---------- vendas: R0015 resumo de saída ----------

    [Fact]
    public void Vendas_R0015_RemoveDuplicados_OrdenaPorValorLiquido_ECalculaMarkup()
    {
        var dataset = new ResumoDeSaidaSinteticoDataSet(null, new FiltrosRelatorioR0015
        {
            OrdemAlfabeticaOuValorLiquido = "V", CondicaoOrdemAlfabeticaOuValorLiquido = "=",
            AnaliticoOuSintetico = "S", CondicaoAnaliticoOuSintetico = "="
        }, new ParametrosImutaveis { OidUsuario = 1 });
        // The instance is the sintético subclass, but the private steps are declared on
        // ResumoDeSaidaDataSet, so that type is passed to Chamar.
        Chamar(dataset, typeof(ResumoDeSaidaDataSet), "_InicializaFiltros");

        var linhas = new List<ResumoDeSaidaDataSet.ArquivoTemporario>
        {
            new() { Codigo = "V1", Descricao = "ANA", ValorContabil = 100, ValorCusto = 60, Devolucao = 10 },
            new() { Codigo = "V1", Descricao = "ANA", ValorContabil = 100, ValorCusto = 60, Devolucao = 10 },
            new() { Codigo = "V2", Descricao = "BIA", ValorContabil = 200, ValorCusto = 100, ValorCancelado = 50 }
        };

        // RemoverDuplicados changes the list in place and its return is ignored; the sorted list
        // that follows has only one "V1".
        Chamar(dataset, typeof(ResumoDeSaidaDataSet), "RemoverDuplicados", linhas);
        var ordenadas = (List<ResumoDeSaidaDataSet.ArquivoTemporario>)Chamar(dataset, typeof(ResumoDeSaidaDataSet), "OrdenarResultados", linhas);
        // CalcularTotais writes to the dataset's Total properties, which are read below.
        Chamar(dataset, typeof(ResumoDeSaidaDataSet), "CalcularTotais", ordenadas);

        Assert.Equal(new[] { "V2", "V1" }, ordenadas.Select(l => l.Codigo));   // 150 > 90
        // líquido 300 - 10 - 50 = 240; custo 160 → markup (240/160 - 1) × 100 = 50; margem (160/240 - 1) × -100 = 33,33
        Assert.Equal(50m, dataset.TotalMarkupCalculado);
        Assert.Equal(33.33m, dataset.TotalMargemBrutaCalculada);
    }

    [Fact]
    public void Vendas_R0015_FreteECancelamentoNaoInformados_FicamForaDaVendaEDaMargem()
    {
        var dataset = new ResumoDeSaidaSinteticoDataSet(null, new FiltrosRelatorioR0015
        {
            AnaliticoOuSintetico = "S", CondicaoAnaliticoOuSintetico = "="
        }, new ParametrosImutaveis { OidUsuario = 1 });
        Chamar(dataset, typeof(ResumoDeSaidaDataSet), "_InicializaFiltros");

        // ValContab 110 with ValFrete 10 comes back as 100, so freight is taken out when the
        // filter leaves it unset.
        var notas = (List<ResumoDeSaidaDataSet.ObjetoNfSai>)Chamar(dataset, typeof(ResumoDeSaidaDataSet), "ConsiderarFreteVenda",
            new List<ResumoDeSaidaDataSet.ObjetoNfSai> { new() { ValContab = 110, ValFrete = 10 } });
        // The markup here is computed on ValorPrecoVendido, not on an accounting value.
        var linhas = new List<ResumoDeSaidaDataSet.ArquivoTemporario> { new() { ValorPrecoVendido = 200, ValorCusto = 100, ValorCancelado = 50 } };
        Chamar(dataset, typeof(ResumoDeSaidaDataSet), "RecalcularMarkupSintetico", linhas);

        Assert.Equal(100m, notas.Single().ValContab);
        // sem deduzir o cancelamento: markup (200/100 - 1) × 100 = 100; margem (100/200 - 1) × -100 = 50
        Assert.Equal(100m, linhas[0].Markup);
        Assert.Equal(50m, linhas[0].ValorMargemBruta);
    }

    // ---------- vendas: R0028 pedidos de venda ----------

    private sealed class PedidosDeVendaDeTeste : PedidosDeVendaSinteticoDataSet
    {
        public PedidosDeVendaDeTeste(FiltrosPedidosDeVenda filtros) : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }
        public void Inicializar() => _InicializaFiltros();
    }

    [Fact]
    public void Vendas_R0028_SituacaoParcialSemFaturado_TrazOsParcialmenteFaturados()
    {
        // Asking only for status "P" must also bring in orders matched by the SITVEN '2' condition
        // shown below.
        var dataset = new PedidosDeVendaDeTeste(new FiltrosPedidosDeVenda { SituacoesPedido = new[] { "P" } });
        dataset.Inicializar();

        Assert.Contains("OR (SITVEN = '2' AND SITUACAO = 'P')", dataset.CondicoesDaConsulta());
    }

    // ---------- filtros: NOT IN com mais de mil valores ----------

    [Fact]
    public void Filtro_NotInComMaisDeMilValores_ExcluiTodosOsBlocosEOInversoTrazQualquerBloco()
    {
        // 1001 values are split into blocks, with 1001 alone in the last block. The normal form
        // ANDs a NOT IN for each block, and the inverse ORs an IN for each, so a value in any
        // block matches.
        var filtro = new FiltroNotIn<int[]>(Enumerable.Range(1, 1001).ToArray(), null);

        Assert.EndsWith(") AND C.OID NOT IN (1001) )", filtro.ToSqlWhere("C.OID"));
        Assert.EndsWith(") OR C.OID IN (1001) )", filtro.ToSqlWhereInverso("C.OID"));
    }

    // ---------- financeiro: R0045 contas a pagar ----------

    private sealed class ContaPagarDeTeste : ContaPagarAnaliticoDataSet
    {
        public ContaPagarDeTeste(FiltrosAnaliticoSinteticoContaPagar filtros) : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }
        public void Inicializar() => _InicializaFiltros();
    }

    /// <summary>
    /// The option values passed in are not the stored codes. The expected lists, including their
    /// order, are what the WHERE clause must contain.
    /// </summary>
    [Theory]
    [InlineData(1, 1, "CP.SITUACAOPREVISAO IN (1)", "CP.SITUACAOPROTESTO IN (1)")]
    [InlineData(10, 10, "CP.SITUACAOPREVISAO IN (1, 3, 4)", "CP.SITUACAOPROTESTO IN (2, 1)")]
    [InlineData(12, 13, "CP.SITUACAOPREVISAO IN (3, 2)", "CP.SITUACAOPROTESTO IN (1, 2, 3)")]
    public void Financeiro_R0045_SituacoesDePrevisaoECartorio_ViramOsCodigosGravados(byte previsao, int cartorio, string esperadoPrevisao, string esperadoCartorio)
    {
        var dataset = new ContaPagarDeTeste(new FiltrosAnaliticoSinteticoContaPagar { ListaFiliais = new[] { 8 }, SituacaoPrevisao = previsao, SituacaoCartorio = cartorio });
        dataset.Inicializar();

        var sql = new SqlQueryBuilder(true);
        Chamar(dataset, typeof(ContaPagarDataSetBase), "MontarClausulaWhere", sql, true);
        // Spaces and line breaks are removed from both sides, so only the content is compared, not
        // the layout.
        string where = sql.GetWhere().Replace(" ", "").Replace("\r", "").Replace("\n", "");

        Assert.Contains(esperadoPrevisao.Replace(" ", ""), where);
        Assert.Contains(esperadoCartorio.Replace(" ", ""), where);
    }

    // ---------- financeiro: R0043 contas a receber ----------

    [Fact]
    public void Financeiro_R0043_OrdemPorPortador_SelecionaOPortadorDaConta()
    {
        var dataset = new ContaReceberAnaliticoDataSet(null, new FiltrosAnaliticoSinteticoContaReceber
        {
            ListaFiliais = new[] { 8 }, OrdemRelatorio = (int)ContaReceberDataSetBase.OrdenacaoRelatorioContaReceber.Portador
        }, new ParametrosImutaveis { OidUsuario = 1 });
        Chamar(dataset, typeof(ContaReceberDataSetBase), "_InicializaFiltros");

        var select = (SqlQueryBuilder)Chamar(dataset, typeof(ContaReceberDataSetBase), "MontarSelectRelatorio");

        // Ordering by portador needs the account's RPORTADOR column in the select, under the alias
        // OidPortador.
        Assert.Contains("CR.RPORTADOR OidPortador", select.Texto);
    }

    // ---------- comissão: R003E comissão por produto ----------

    private sealed class ComissaoDeTeste : ComissaoPorProdutoSinteticoDataSet
    {
        public ComissaoDeTeste(FiltrosComissaoPorProduto filtros) : base(null, filtros, new ParametrosImutaveis { OidUsuario = 1 }) { }
        public bool Validar(out ErroSistema erro) => _ExecutarValidacoes(out erro);
        public void Inicializar() => _InicializaFiltros();
    }

    /// <summary>
    /// The rows, in order: no filial; no vendedor; a commission type outside 1–2; an ordering other
    /// than 0.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new[] { "V1" }, 1, 0, "Nenhuma filial foi informada.")]
    [InlineData(new[] { "01" }, new string[0], 1, 0, "Nenhum vendedor foi informado.")]
    [InlineData(new[] { "01" }, new[] { "V1" }, 3, 0, "Tipo da Comissão é inválido! [Esperado: 1 ou 2]")]
    [InlineData(new[] { "01" }, new[] { "V1" }, 1, 2, "Ordenação é inválida! [Esperado: 0]")]
    public void Comissao_R003E_FiltrosInvalidos_Recusa(string[] filiais, string[] vendedores, byte tipo, int ordem, string mensagem)
    {
        // A fresh SQLite database is created before this dataset is built; the SQL-only test below
        // does without it.
        AmbienteDeTeste.NovoBancoSqlite();
        var dataset = new ComissaoDeTeste(new FiltrosComissaoPorProduto
        {
            ListaFiliais = filiais, ListaVendedores = vendedores, TipoDaComissao = tipo, OrdemRelatorio = ordem,
            DataInicial = new DateTime(2026, 12, 1), DataFinal = new DateTime(2026, 12, 31)
        });

        Assert.False(dataset.Validar(out var erro));
        Assert.Equal("E000A", erro.CodigoErro);
        Assert.Contains(mensagem, erro.Mensagem);
    }

    [Fact]
    public void Comissao_R003E_DevolucaoComVendedorSoNoItem_FiltraOVendedorDoItem()
    {
        var dataset = new ComissaoDeTeste(new FiltrosComissaoPorProduto
        {
            ListaFiliais = new[] { "01" }, ListaVendedores = new[] { "V1" }, TipoDaComissao = 1,
            DataInicial = new DateTime(2026, 12, 1), DataFinal = new DateTime(2026, 12, 31)
        });
        dataset.Inicializar();

        // ObterSqlDevolucoes is private to ComissaoPorProdutoDataSetBase, so that type is passed
        // to Chamar.
        var sql = (string)Chamar(dataset, typeof(ComissaoPorProdutoDataSetBase), "ObterSqlDevolucoes");
        // o ramo das devoluções sem vendedor na nota (M.CodVend = '') filtra a lista pelo vendedor do item
        string ramoDoItem = sql[sql.IndexOf("UNION ALL")..sql.IndexOf("AND M.CodVend = ''")];

        // The slice runs from the first "UNION ALL" up to, but not including, the "M.CodVend = ''"
        // marker, so no M.CodVend may appear in that branch; a missing marker makes IndexOf return
        // −1, and the slice then throws.
        Assert.DoesNotContain("M.CodVend", ramoDoItem);
        Assert.Contains("D.CodVend", ramoDoItem);
    }
}
