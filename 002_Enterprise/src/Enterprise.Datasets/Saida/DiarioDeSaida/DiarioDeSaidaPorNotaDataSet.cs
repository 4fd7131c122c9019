/*
 * Builds and runs a SQL query over output invoices, their items and products for report R0036, and
 * maps each result row into an ObjetoFinalDiarioDeSaidaPorNota. The raw filter object is wrapped
 * into typed filter properties by _InicializaFiltros. Those properties then drive two paths:
 * _InicializaParametros turns them into display texts, and MontarWhere turns them into WHERE
 * conditions inside ObterConsultaSql. Both paths dereference the filter properties, so
 * _InicializaFiltros must run before _InicializaParametros and _Carregar. _Carregar replaces Dados
 * with the mapped list.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Saida.DiarioDeSaida;

[Relatorio("R0036")]
public class DiarioDeSaidaPorNotaDataSet : Dataset<DiarioDeSaidaPorNotaDataSet>
{
    /// <summary>
    /// The filtros argument must be a FiltrosRelatorioR0036, because the validation and filter
    /// setup methods cast Filtros back to that type.
    /// </summary>
    public DiarioDeSaidaPorNotaDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0036 filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "25";
    }

    // Filtros
    public FiltroIgual<string> CodigoFilial { get; set; }
    public FiltroIgual<string> CodigoFilialDestino { get; set; }
    public FiltroIgual<string> NotaFiscal { get; set; }
    public FiltroIgual<string> SerieNF { get; set; }
    public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
    /// <summary>
    /// The two emission dates feed both the ParamPeriodo text and the inclusive date bounds added
    /// in MontarWhere.
    /// </summary>
    public FiltroMaiorOuIgual<DateTime> DataEmissaoInicial { get; set; }
    public FiltroMenorOuIgual<DateTime> DataEmissaoFinal { get; set; }
    /// <summary>
    /// Matched against NF.TPO, which the query joins to TPO_R by HIERARQUIANUMERO.
    /// </summary>
    public FiltroIn<string[]> ListaTpos { get; set; }
    public FiltroIn<int[]> ListaClientes { get; set; }
    public FiltroIn<int[]> ListaFornecedores { get; set; }

    // Parâmetros
    [Parametro] public string ParamCodigoFilial { get; set; }
    [Parametro] public string ParamCodigoFilialDestino { get; set; }
    [Parametro] public string ParamNotaFiscal { get; set; }
    [Parametro] public string ParamSerieNF { get; set; }
    [Parametro] public string ParamImprimirDescricaoLonga { get; set; }
    /// <summary>
    /// Always of the form "start até end", with "__/__/____" standing in for each missing side.
    /// </summary>
    [Parametro] public string ParamPeriodo { get; set; }
    [Parametro] public string ParamListaTpos { get; set; }
    /// <summary>
    /// The *Selecionados texts hold "Não" when the matching list flag is "Não"; otherwise they hold
    /// the names looked up for the chosen ids.
    /// </summary>
    [Parametro] public string ParamListaTposSelecionados { get; set; }
    [Parametro] public string ParamListaFornecedores { get; set; }
    [Parametro] public string ParamListaFornecedoresSelecionados { get; set; }
    [Parametro] public string ParamListaClientes { get; set; }
    [Parametro] public string ParamListaClientesSelecionados { get; set; }


    /// <summary>
    /// Runs the validation pipeline over the raw filters. On success erroSistema stays null and
    /// true is returned. On failure an E000A error is returned whose message is built by
    /// substituting the pipeline's message for the %mensagem placeholder.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;
        var filtros = (FiltrosRelatorioR0036)Filtros;
        var res = new PipelineValidacoes<FiltrosRelatorioR0036>(filtros).Executar();

        if (!res.DadosValidos) erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", res.Mensagem } }) };
        return res.DadosValidos;
    }
    /// <summary>
    /// Wraps each raw filter value in a typed filter. Only the three list filters receive
    /// dbContext.
    /// </summary>
    protected override void _InicializaFiltros()
    {
        var filtros = (FiltrosRelatorioR0036)Filtros;

        CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
        CodigoFilialDestino = new FiltroIgual<string>(filtros.CodigoFilialDestino);
        NotaFiscal = new FiltroIgual<string>(filtros.NotaFiscal);
        SerieNF = new FiltroIgual<string>(filtros.SerieNF);
        ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        DataEmissaoInicial = new FiltroMaiorOuIgual<DateTime>(filtros.DataEmissaoInicial);
        DataEmissaoFinal = new FiltroMenorOuIgual<DateTime>(filtros.DataEmissaoFinal);
        ListaTpos = new FiltroIn<string[]>(filtros.ListaTpos, dbContext);
        ListaClientes = new FiltroIn<int[]>(filtros.ListaClientes, dbContext);
        ListaFornecedores = new FiltroIn<int[]>(filtros.ListaFornecedores, dbContext);
    }

    /// <summary>
    /// Reads the filter properties, so it fails with a null reference if _InicializaFiltros has not
    /// run. Text filters show their value or "Não". ImprimirDescricaoLonga shows "Sim" only for the
    /// exact value "S"; "N", "s" or an unfilled filter all give "Não".
    /// </summary>
    protected override void _InicializaParametros()
    {
        ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
        ParamCodigoFilialDestino = CodigoFilialDestino.FiltroPreenchido() ? CodigoFilialDestino.Valor : "Não";
        ParamNotaFiscal = NotaFiscal.FiltroPreenchido() ? NotaFiscal.Valor : "Não";
        ParamSerieNF = SerieNF.FiltroPreenchido() ? SerieNF.Valor : "Não";
        ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";

        if (FiltroDefinido(DataEmissaoInicial) && FiltroDefinido(DataEmissaoFinal)) ParamPeriodo = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        else if (FiltroDefinido(DataEmissaoInicial)) ParamPeriodo = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
        else if (FiltroDefinido(DataEmissaoFinal)) ParamPeriodo = $"__/__/____ até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        else ParamPeriodo = "__/__/____ até __/__/____";
        // A list counts as chosen only when it is filled and has at least one element; an empty
        // array gives "Não".
        ParamListaTpos = ListaTpos.FiltroPreenchido() && ListaTpos.Valor.Any() ? "Sim" : "Não";
        ParamListaClientes = ListaClientes.FiltroPreenchido() && ListaClientes.Valor.Any() ? "Sim" : "Não";
        ParamListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? "Sim" : "Não";
        // The name lookup query runs only when the flag is "Sim", so unused lists cost no database
        // access.
        ParamListaTposSelecionados = ParamListaTpos == "Não" ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpos);
        ParamListaClientesSelecionados = ParamListaClientes == "Não" ? "Não" : MontarListaFiltro.NomesClientes(dbContext, ListaClientes);
        ParamListaFornecedoresSelecionados = ParamListaFornecedores == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, ListaFornecedores);
    }

    /// <summary>
    /// Each row becomes one item line. Missing or null columns map to "" for strings, 0 for
    /// decimals and null for the date. IPI is per unit: an IPI rate of 10 on a price of 50 gives 5,
    /// not multiplied by quantity. PrecoTotal is price times quantity, for example 50 × 3 = 150.
    /// </summary>
    public override ResultadoOperacao<DiarioDeSaidaPorNotaDataSet> _Carregar()
    {
        var sql = ObterConsultaSql();
        var lista = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new ObjetoFinalDiarioDeSaidaPorNota
        {
            DataEmissao = GetDateTimeValue(row, "DTEMIS"),
            NotaFiscal = GetStringValue(row, "NUMNOTA"),
            Serie = GetStringValue(row, "SERIE"),
            Filial = GetStringValue(row, "FILIAL"),
            TPO = GetStringValue(row, "TPO"),
            NumeroPedido = GetStringValue(row, "NUMPEDIDO"),
            Fornecedor = GetStringValue(row, "FORNECEDOR"),
            Cliente = GetStringValue(row, "CLIENTE"),
            RazaoSocial = GetStringValue(row, "RAZAOSOCIAL"),
            CodigoProduto = GetStringValue(row, "CODPRO"),
            Referencia = GetStringValue(row, "CodInterno"),
            Descricao = GetStringValue(row, "DESCRICAO"),
            Quantidade = GetDecimalValue(row, "QUANT"),
            Unidade = GetStringValue(row, "UNIDADE"),
            PrecoUnitario = GetDecimalValue(row, "PRECO"),
            IPI = GetDecimalValue(row, "ALIQIPI") * GetDecimalValue(row, "PRECO") / 100,
            PrecoTotal = (GetDecimalValue(row, "PRECO") * GetDecimalValue(row, "QUANT")),
            Desconto = GetDecimalValue(row, "DESCONTO"),
            Frete = GetDecimalValue(row, "VALFRETE"),
            ICMS = GetDecimalValue(row, "ICMS"),
            Seguro = GetDecimalValue(row, "VALSEGURO"),
            TotalNotaFiscal = GetDecimalValue(row, "VALCONTAB")
        }).ToList();

        // No failure result is produced here; errors from the query or from the Convert calls
        // propagate out of the method.
        Dados = lista;
        return ResultadoOperacao<DiarioDeSaidaPorNotaDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Assembles the SELECT from fixed fragments and from the long description choice, then appends
    /// the conditions from MontarWhere.
    /// </summary>
    private string ObterConsultaSql()
    {
        var selectColumn = "";
        var joinComplemento = "";
        var joinProdutoComplemento = "";
        // Each name subquery returns null when the looked-up name is '(Indeterminado)'.
        // GetStringValue then turns that null into "".
        const string selectFornecedorCodForm = @"
            CASE
                WHEN (select top 1 f.NOME from ForneceCad f where f.oid = PD.codfor) = '(Indeterminado)' THEN null 
                ELSE (select top 1 f.NOME from ForneceCad f where f.oid = PD.codfor) 
            END AS FORNECEDOR,";
        const string selectClienteCodclie = @"
            CASE
                WHEN (select top 1 cl.nome from clientecad cl where cl.oid = NF.codclie) = '(Indeterminado)' THEN null 
                ELSE (select top 1 cl.nome from clientecad cl where cl.oid = NF.codclie) 
            END AS CLIENTE,";
        const string selectClienteComplemento = @"
            CASE
                WHEN (select top 1 cpl.razsoc from complnffat cpl where cpl.numord = NF.numord) = '(Indeterminado)' THEN null 
                ELSE (select top 1 cpl.razsoc from complnffat cpl where cpl.numord = NF.numord) 
            END AS RAZAOSOCIAL";
        // Under SQL NULL rules, if any of the three ICMS columns is NULL the sum is NULL, which
        // GetDecimalValue maps to 0.
        const string selectICMS = @"(NF.valicm + NF.valicm2 + NF.valicm3) as ICMS,";
        // A pedido number of 7 or NULL yields 0. Otherwise STR returns a right-justified string
        // padded with leading spaces, which GetStringValue trims away.
        const string selectNumPedido = @"
            CASE
                WHEN NF.numped = 7 OR NF.numped IS NULL THEN 0
                ELSE STR(NF.numped)
            END AS NUMPEDIDO,";

        // With "S", the description comes from ComplementoProduto through a LEFT JOIN, so a
        // product with no complement row gets a null description and ends up as "".
        if (ImprimirDescricaoLonga.Valor == "S")
        {
            selectColumn = "PC.DescricaoLonga AS DESCRICAO";
            joinComplemento = "LEFT JOIN ComplementoProduto PC ON PC.CodPro = PD.CodPro";
        }
        else
        {
            selectColumn = "PD.Descr AS DESCRICAO";
        }

        // The inner joins keep only products that have output items whose invoice header exists.
        // The LEFT JOIN on TPO_R keeps rows whose TPO has no match, leaving the TPO name null. The
        // ORDER BY groups rows by date, then by note, order and product.
        var sQuery = $@"
        SELECT 
            {selectColumn},
            PD.CodInterno,
            IT.DTEMIS,
            IT.CODPRO,
            IT.UNIDADE,
            IT.VALCHE,
            IT.QUANT,
            IT.PRECO,
            IT.ALIQIPI,
            NF.FILIAL,
            TPO.NOME AS TPO,
            {selectNumPedido}
            NF.NUMORD,
            NF.NUMNOTA,
            NF.SERIE,
            NF.DTEMIS,
            NF.VALCONTAB,
            NF.VALFRETE,
            {selectICMS}
            NF.VALSEGURO,
            NF.DESCONTO,
            {selectFornecedorCodForm}
            {selectClienteCodclie}
            {selectClienteComplemento}
        FROM PRODUTOCAD PD
        JOIN ITNFSAICAD IT ON PD.CODPRO = IT.CODPRO
        JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
        LEFT JOIN TPO_R TPO ON NF.TPO = TPO.HIERARQUIANUMERO
        {joinComplemento}
        {joinProdutoComplemento}
        {MontarWhere()}
        ORDER BY IT.DTEMIS, NF.NUMNOTA, NF.NUMORD, PD.CODPRO
    ";
        return sQuery;
    }


    /// <summary>
    /// The fixed conditions drop product codes starting with 'T'. They also keep only invoices with
    /// EST of '1' or '3', ATUALIZ equal to 1 and no cancellation date.
    /// </summary>
    private string MontarWhere()
    {
        var where = new List<string>
        {
            "IT.CODPRO = PD.CODPRO",
            "substring(IT.CODPRO,1,1) != 'T'",
            "IT.NUMORD = NF.NUMORD",
            "NF.EST IN ('1','3')",
            "NF.ATUALIZ = 1",
            "NF.DTCANCEL IS NULL"
        };

        // Each optional filter adds its condition only when FiltroDefinido reports it set;
        // ToSqlWhere builds the condition for the given column.
        if (FiltroDefinido(CodigoFilial))
            where.Add(CodigoFilial.ToSqlWhere("NF.FILIAL"));

        if (FiltroDefinido(CodigoFilialDestino))
            where.Add(CodigoFilialDestino.ToSqlWhere("NF.FILTRANSF"));

        if (FiltroDefinido(NotaFiscal))
            where.Add(NotaFiscal.ToSqlWhere("NF.NUMNOTA"));

        if (FiltroDefinido(SerieNF))
            where.Add(SerieNF.ToSqlWhere("NF.SERIE"));

        // Dates are written as yyyy-MM-dd literals, and both bounds are inclusive.
        if (FiltroDefinido(DataEmissaoInicial))
            where.Add($"NF.DTEMIS >= '{DataEmissaoInicial.Valor:yyyy-MM-dd}'");

        if (FiltroDefinido(DataEmissaoFinal))
            where.Add($"NF.DTEMIS <= '{DataEmissaoFinal.Valor:yyyy-MM-dd}'");

        if (FiltroDefinido(ListaClientes))
            where.Add(ListaClientes.ToSqlWhere("NF.CODCLIE"));

        // Suppliers are matched on the product's supplier PD.CODFOR, the same column the
        // FORNECEDOR subquery reads, not on any invoice field.
        if (FiltroDefinido(ListaFornecedores))
            where.Add(ListaFornecedores.ToSqlWhere("PD.CODFOR"));

        if (FiltroDefinido(ListaTpos))
            where.Add(ListaTpos.ToSqlWhere("NF.TPO"));

        // The conditions are joined with AND, one per line.
        return !where.Any() ? string.Empty : "WHERE " + string.Join(Environment.NewLine + " AND ", where);
    }

    /// <summary>
    /// A missing key or a null value gives "". Any other value is converted with ToString and
    /// trimmed, which also removes STR padding.
    /// </summary>
    private static string? GetStringValue(Dictionary<string, object?> row, string key) => row.ContainsKey(key) && row[key] != null ? row[key]?.ToString()?.Trim() : "";

    /// <summary>
    /// A missing key or a null value gives 0; any other value goes through Convert.ToDecimal.
    /// </summary>
    private static decimal GetDecimalValue(Dictionary<string, object?> row, string key) => row.ContainsKey(key) && row[key] != null ? Convert.ToDecimal(row[key]) : 0;

    /// <summary>
    /// A missing key or a null value gives null rather than a default date.
    /// </summary>
    private static DateTime? GetDateTimeValue(Dictionary<string, object?> row, string key) => row.ContainsKey(key) && row[key] != null ? Convert.ToDateTime(row[key]) : null;

    /// <summary>
    /// One instance per query row, that is, per invoice item. The invoice-level values such as
    /// frete, ICMS and total repeat on every item of the same note.
    /// </summary>
    public sealed class ObjetoFinalDiarioDeSaidaPorNota
    {
        public DateTime? DataEmissao { get; set; }
        public string? Cliente { get; set; }
        public string? CodigoProduto { get; set; }
        public string? Descricao { get; set; }
        public string? Filial { get; set; }
        public string? Fornecedor { get; set; }
        public string? NotaFiscal { get; set; }
        public string? NumeroPedido { get; set; }
        public string? RazaoSocial { get; set; }
        public string? Referencia { get; set; }
        public string? Serie { get; set; }
        public string? TPO { get; set; }
        public string? Unidade { get; set; }
        public decimal Desconto { get; set; }
        public decimal Frete { get; set; }
        public decimal IPI { get; set; }
        public decimal ICMS { get; set; }
        public decimal PrecoTotal { get; set; }
        public decimal PrecoUnitario { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Seguro { get; set; }
        public decimal TotalNotaFiscal { get; set; }
    }
}
