/*
 * Report dataset registered as "R0039" that turns the request's FiltrosRelatorioR0039 into a SQL
 * query over outgoing invoice items and maps each returned row to an item object with
 * discount-adjusted prices. The overridden steps work in sequence: validation runs the filter
 * pipeline, _InicializaFiltros wraps each input in a typed filter, _InicializaParametros turns
 * those filters into display strings, and _Carregar builds the SQL through ObterConsultaSql and
 * MontarWhere and fills Dados. The parameter and SQL steps read the filter properties, so they
 * depend on _InicializaFiltros having run first.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Saida.DiarioDeSaida;

[Relatorio("R0039")]
public class DiarioDeSaidaPorItemDataSet : Dataset<DiarioDeSaidaPorItemDataSet>
{
    public DiarioDeSaidaPorItemDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0039 filtros, ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "25"; // Codigo do relatorio de Diario de Saida no sistema main(cliente).
    }

    /// <summary>
    /// These filter properties stay null until _InicializaFiltros assigns them.
    /// </summary>
    public FiltroIgual<string>            CodigoFilial              { get; set; }
    public FiltroIgual<string>            CodigoFilialDestino       { get; set; }
    public FiltroIgual<string>            ImprimirDescricaoLonga    { get; set; }
    public FiltroIgual<string>            Status                    { get; set; }
    public FiltroMaiorOuIgual<DateTime>   DataEmissaoInicial        { get; set; }
    public FiltroMenorOuIgual<DateTime>   DataEmissaoFinal          { get; set; }
    public FiltroIn<string[]>             ListaProdutos             { get; set; }
    public FiltroIn<string[]>             ListaTpos                 { get; set; }
    public FiltroIn<int[]>                ListaClientes             { get; set; }
    public FiltroIn<int[]>                ListaFornecedores         { get; set; }

    // Parametros do Relatorio.
    [Parametro] public string? ParamCodigoFilial                    { get; set; }
    [Parametro] public string? ParamCodigoFilialDestino             { get; set; }
    [Parametro] public string? ParamImprimirDescricaoLonga          { get; set; }
    [Parametro] public string? ParamStatus                          { get; set; }
    /// <summary>
    /// Holds the period as "start até end", with underscores standing in for an open end.
    /// </summary>
    [Parametro] public string? ParamPeriodo                         { get; set; }
    [Parametro] public string? ParamListaProdutos                   { get; set; }
    /// <summary>
    /// Each "Selecionados" parameter is either "Não" or the text that MontarListaFiltro builds for
    /// the chosen items.
    /// </summary>
    [Parametro] public string? ParamListaProdutosSelecionados       { get; set; }
    [Parametro] public string? ParamListaTpos                       { get; set; }
    [Parametro] public string? ParamListaTposSelecionados           { get; set; }
    [Parametro] public string? ParamListaFornecedores               { get; set; }
    [Parametro] public string? ParamListaFornecedoresSelecionados   { get; set; }
    [Parametro] public string? ParamListaClientes                   { get; set; }
    [Parametro] public string? ParamListaClientesSelecionados       { get; set; }


    // ================================================================ (1) ================================================================
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        // Stays null when validation passes, so callers only get an error object on failure.
        erroSistema = null;

        // The cast throws InvalidCastException if the base holds a filters object of another type.
        FiltrosRelatorioR0039 inputFiltros = (FiltrosRelatorioR0039)Filtros;

        var val = new PipelineValidacoes<FiltrosRelatorioR0039>(inputFiltros).Executar();

        if (!val.DadosValidos)
        {
            // The E000A message template has its %mensagem placeholder replaced by the pipeline's
            // own validation message.
            erroSistema = new() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar(codigoErro: "E000A", new Dictionary<string, string>() {{"%mensagem", val.Mensagem}})};
        }

        return val.DadosValidos;
    }

    // ================================================================ (2) ================================================================
    protected override void _InicializaFiltros()
    {
        FiltrosRelatorioR0039 inputFiltros = (FiltrosRelatorioR0039)Filtros;

        CodigoFilial                  = new FiltroIgual<string>(inputFiltros.CodigoFilial);
        CodigoFilialDestino           = new FiltroIgual<string>(inputFiltros.CodigoFilialDestino);
        ImprimirDescricaoLonga        = new FiltroIgual<string>(inputFiltros.ImprimirDescricaoLonga);
        Status                        = new FiltroIgual<string>(inputFiltros.Status);
        DataEmissaoInicial            = new FiltroMaiorOuIgual<DateTime>(inputFiltros.DataEmissaoInicial);
        DataEmissaoFinal              = new FiltroMenorOuIgual<DateTime>(inputFiltros.DataEmissaoFinal);
        // The list filters also receive the database context, and the null-forgiving operators
        // only silence compiler warnings without adding any runtime check.
        ListaProdutos                 = new FiltroIn<string[]>(inputFiltros.ListaProduto!, dbContext!);
        ListaTpos                     = new FiltroIn<string[]>(inputFiltros.ListaTpos!, dbContext!);
        ListaClientes                 = new FiltroIn<int[]>(inputFiltros.ListaClientes!, dbContext!);
        ListaFornecedores             = new FiltroIn<int[]>(inputFiltros.ListaFornecedores!, dbContext!);
    }

    // ================================================================ (3) ================================================================
    protected override void _InicializaParametros()
    {
        // Any() on a string checks for at least one character, so an unset or empty branch code
        // shows "Não" and a code such as "01" is shown as is.
        ParamCodigoFilial               = CodigoFilial.FiltroPreenchido()           && CodigoFilial.Valor.Any()           ? CodigoFilial.Valor                                    : "Não";
        ParamCodigoFilialDestino        = CodigoFilialDestino.FiltroPreenchido()    && CodigoFilialDestino.Valor.Any()    ? CodigoFilialDestino.Valor                             : "Não";
        // Only an exact "S" gives "Sim", so "s" or "N" both display "Não".
        ParamImprimirDescricaoLonga     = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S"? "Sim"                                             : "Não";
        ParamStatus                     = Status.FiltroPreenchido()                 && Status.Valor.Any()                 ? Status.Valor                                          : "Não";
        
        // Tratamento para filtros de Data Inicial e Data Final.
        if (FiltroDefinido(DataEmissaoInicial) && FiltroDefinido(DataEmissaoFinal))
        {
            ParamPeriodo                = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataEmissaoInicial))
        {
            ParamPeriodo                = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataEmissaoFinal))
        {
            ParamPeriodo                = $"__/__/____ até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParamPeriodo                = "__/__/____ até __/__/____";
        }

        // "Sim" only when the list filter is filled and holds at least one element.
        ParamListaProdutos               = ListaProdutos.FiltroPreenchido()       && ListaProdutos.Valor.Any()       ? "Sim" : "Não";
        ParamListaTpos                   = ListaTpos.FiltroPreenchido()           && ListaTpos.Valor.Any()           ? "Sim" : "Não";
        ParamListaClientes               = ListaClientes.FiltroPreenchido()       && ListaClientes.Valor.Any()       ? "Sim" : "Não";
        ParamListaFornecedores           = ListaFornecedores.FiltroPreenchido()   && ListaFornecedores.Valor.Any()   ? "Sim" : "Não";

        // Depends on the four assignments above, because only a list flagged "Sim" makes the
        // database lookup that names the selected items.
        ParamListaProdutosSelecionados      = ParamListaProdutos        == "Não"  ? "Não" : MontarListaFiltro.CodigosInternosProdutos(dbContext!, ListaProdutos);
        ParamListaTposSelecionados          = ParamListaTpos            == "Não"  ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext!, ListaTpos);
        ParamListaClientesSelecionados      = ParamListaClientes        == "Não"  ? "Não" : MontarListaFiltro.NomesClientes(dbContext!, ListaClientes);
        ParamListaFornecedoresSelecionados  = ParamListaFornecedores    == "Não"  ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext!, ListaFornecedores);
    }

    // ================================================================ (4) ================================================================
    public override ResultadoOperacao<DiarioDeSaidaPorItemDataSet> _Carregar()
    {
        var sql = ObterConsultaSql();

        // Rows come back as dictionaries keyed by column name, and the mapping below reads them
        // through the Get* helpers.
        var rows = Enterprise.DB.ExecutarSQL.DictAsObject(sql, dbContext!);

        // ValorUnitario and ValorTotal each call CalcularPreco, which reads the same price,
        // quantity and discount columns from the row.
        var dados = rows.Select(row => new DiarioDeSaidaPorItemDataSet.ObjetoFinalDiarioDeSaidaPorItem
        {
            Descricao     = GetStringValue(row, "DESCRICAO"),
            ValorUnitario = CalcularPreco(row, "Unitario"),
            ValorTotal    = CalcularPreco(row, "Total"),
            NotaFiscal    = GetStringValue(row, "NUMNOTA"),
            Unidade       = GetStringValue(row, "UNIDADE"),
            Quantidade    = GetDecimalValue(row, "QUANT"),
            CodigoProduto = GetStringValue(row, "CODPRO"),
            DataChegada   = GetDateTimeValue(row, "DTEMIS"),
            Filial        = GetStringValue(row, "FILIAL"),
        }).ToList();

        // Replaces any earlier result with this list, which is empty when the query returns no
        // rows.
        Dados = dados;

        return ResultadoOperacao<DiarioDeSaidaPorItemDataSet>.Sucesso(this);
    }

    // ================================================================ (5) ================================================================
    string ObterConsultaSql()
    {
        string linhaDescricao;

        string leftJoinComplementoProduto    = "";
        string leftJoinSetorEstoque         = "";

        // With "S" the description comes from ComplementoProduto through a LEFT JOIN, so products
        // without a complement row are still listed, and their null description becomes "" in
        // GetStringValue.
        if (ImprimirDescricaoLonga.Valor == "S")
        {
            linhaDescricao                  = "PC.DescricaoLonga AS DESCRICAO";
            leftJoinComplementoProduto      = $"LEFT JOIN ComplementoProduto PC ON PC.CodPro = PR.CodPro";
        }
        else
        {
            linhaDescricao                  = "PR.Descr AS DESCRICAO";
        }

        // Rows are ordered by item emission date, then product code, then invoice number, and the
        // empty join strings leave blank lines in the text.
        var sqlDiarioSaida = $@"
        SELECT 
            {linhaDescricao},
            PR.CodInterno,
            pr.Unid1, 
            pr.FaConv, 
            it.DtEmis, 
            it.CodPro, 
            Nf.NumNota, 
            it.Unidade, 
            it.Filial, 
            it.ValChe, 
            it.Quant, 
            it.Preco,
            it.ValDesc, 
            nf.ValContab, 
            nf.ValFrete, 
            nf.ValIpi, 
            nf.Desconto 
        FROM PRODUTOCAD PR
        JOIN ITNFSAICAD IT ON PR.CODPRO = IT.CODPRO
        JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
        {leftJoinComplementoProduto}
        {leftJoinSetorEstoque}
        {MontarWhere()}
        ORDER BY IT.DTEMIS, IT.CODPRO, NF.NUMNOTA
    ";

        return sqlDiarioSaida;
    }

    // ================================================================ (6) ================================================================
    string MontarWhere()
    {
        // These three conditions apply in every case: the item is tied to its product, product
        // codes starting with 'T' are left out, and only items with AtuaItem = 1 are kept.
        List<string> ands = new List<string>() { "IT.CODPRO = PR.CODPRO", "substring(IT.CODPRO,1,1) != 'T'", "it.AtuaItem = 1"};

        if (FiltroDefinido(CodigoFilial))
        {
            ands.Add(CodigoFilial.ToSqlWhere("IT.FILIAL"));
        }

        if (FiltroDefinido(CodigoFilialDestino))
        {
            ands.Add(CodigoFilialDestino.ToSqlWhere("NF.FILTRANSF"));
        }

        if (Status.FiltroPreenchido())
        {
            // Single quotes in the status are doubled so the value stays one SQL literal, for
            // example O'X becomes 'O''X'.
            ands.Add("PR.STATUS = '" + Status.Valor?.Replace("'", "''") + "'");
        }
        
        if (FiltroDefinido(DataEmissaoInicial))
        {
            // Only the date part is written as yyyy-MM-dd, and the range is checked against the
            // invoice's DTEMIS rather than the item's.
            ands.Add($"NF.DTEMIS >= '{DataEmissaoInicial.Valor:yyyy-MM-dd}'");
        }
        
        if (FiltroDefinido(DataEmissaoFinal))
        {
            ands.Add($"NF.DTEMIS <= '{DataEmissaoFinal.Valor:yyyy-MM-dd}'");
        }

        // Both branches add the same invoice conditions (state 1 or 3, ATUALIZ = 1, not
        // cancelled), and the client branch also restricts NF.CODCLIE to the selected clients.
        if (FiltroDefinido(ListaClientes))
        {
            ands.Add("IT.NUMORD = NF.NUMORD");
            ands.Add(ListaClientes.ToSqlWhere("NF.CODCLIE"));
            ands.Add("NF.EST IN ('1','3')");
            ands.Add("NF.ATUALIZ = 1");
            ands.Add("NF.DTCANCEL IS NULL");
        }
        else
        {
            ands.Add("IT.NUMORD = NF.NUMORD");
            ands.Add("NF.EST IN ('1','3')");
            ands.Add("NF.ATUALIZ = 1");
            ands.Add("NF.DTCANCEL IS NULL");
        }

        
        if (FiltroDefinido(ListaFornecedores))
        {
            ands.Add(ListaFornecedores.ToSqlWhere("PR.CODFOR"));
        }

        if (FiltroDefinido(ListaProdutos))
        {
            ands.Add(ListaProdutos.ToSqlWhere("PR.CODPRO"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            ands.Add(ListaTpos.ToSqlWhere("NF.TPO"));
        }

        if (!ands.Any()) return string.Empty;

        // Conditions are joined with a newline and AND, so every filter must match.
        return $"WHERE " + string.Join(Environment.NewLine + " AND ", ands);
    }

    // ================================================================ (*) ================================================================
    // Métodos auxiliares para extrair valores do dictionary
    private static string GetStringValue(Dictionary<string, object> row, string key)
        => row.ContainsKey(key) && row[key] != null ? row[key].ToString()!.Trim() : "";

    /// <summary>
    /// Gives 0 when the column is missing or null, and Convert.ToDecimal throws on text that is not
    /// a number.
    /// </summary>
    private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        => row.ContainsKey(key) && row[key] != null ? Convert.ToDecimal(row[key]) : 0m;

    /// <summary>
    /// Gives null when the column is missing or null, so the item's date stays empty.
    /// </summary>
    private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        => row.ContainsKey(key) && row[key] != null ? Convert.ToDateTime(row[key]) : (DateTime?)null;

    /// <summary>
    /// Spreads the invoice discount over the item in proportion to the item's value. Example: Preco
    /// 10, Quant 5, ValDesc 2, ValContab 100, ValFrete 5, ValIpi 5, Desconto 10 gives a base of 100
    /// and a rate of 0.1, so the item discount is 2 + 48 × 0.1 = 6.8, the unit price is 10 − 6.8/5
    /// = 8.64 and the total is 50 − 6.8 = 43.2.
    /// </summary>
    private decimal CalcularPreco(Dictionary<string, object> row, string tipo)
    {
        decimal preco = GetDecimalValue(row, "Preco");
        // Despite the variable name, this reads the invoice-level Desconto column selected as
        // nf.Desconto.
        decimal descItem = GetDecimalValue(row, "Desconto");
        decimal valContab = GetDecimalValue(row, "ValContab");
        decimal valDesc = GetDecimalValue(row, "ValDesc");
        decimal valIpi = GetDecimalValue(row, "ValIpi");
        decimal valFrete = GetDecimalValue(row, "ValFrete");
        decimal quant = GetDecimalValue(row, "Quant");

        // Rebuilds the invoice's goods value before its discount by removing freight and IPI and
        // adding the discount back.
        decimal valContabSemDescIpiFrete = valContab - valFrete - valIpi + descItem;
        // A zero base gives a rate of 0, which avoids dividing by zero and leaves only the item's
        // own discount.
        decimal percDescDoTotalNota = valContabSemDescIpiFrete != 0 ? descItem / valContabSemDescIpiFrete : 0;
        // The item's own discount plus its share of the invoice discount, applied to the item
        // amount left after its own discount.
        decimal valDescItem = valDesc + (preco * quant - valDesc) * percDescDoTotalNota;

        if (tipo == "Unitario")
        {
            // With a quantity of zero the whole discount is taken from the price instead of being
            // split per unit.
            return quant != 0 ? preco - valDescItem / quant : preco - valDescItem;
        }

        if (tipo == "Total")
        {
            return (preco * quant) - valDescItem;
        }

        // Any tipo other than "Unitario" or "Total" gives 0.
        return 0m;
    }

    /// <summary>
    /// One instance per query row, built in _Carregar, with the two price fields taken from
    /// CalcularPreco and the rest copied from columns.
    /// </summary>
    public sealed class ObjetoFinalDiarioDeSaidaPorItem
    {
        // IN: PRODUTOCAD PR + ITNFSAICAD IT ------------------------------------------------------------
        public string? Descricao            { get; set; }
        public string? Unidade              { get; set; }
        
        // CALCULADO ------------------------------------------------------------------------------------
        public decimal ValorUnitario        { get; set; }   
        public decimal ValorTotal           { get; set; }

        // IN: ITNFSAICAD IT + NFSAIDACAD NF --------------------------------------------------------------------
        public string? NotaFiscal           { get; set; }
        public decimal Quantidade           { get; set; }
        public string? CodigoProduto        { get; set; }
        public DateTime? DataChegada        { get; set; }
        public string? Filial               { get; set; }
    }
}
