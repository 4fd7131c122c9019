/*
 * Builds the R002C sale-price report: it turns FiltrosRelatorioR002C into typed filter objects,
 * derives display parameters from them, runs one SQL query and maps each row into
 * ObjetoFinalProdutoRemarcadoPrecoDeVenda. The filter properties are shared state read by the
 * parameters, the SELECT, WHERE and ORDER BY builders and the row mapping, so they must be
 * initialized first. Whether ListaAreaDeVenda is filled switches the whole query shape: joins to
 * AREAPRECAD and ITEM, per-area prices, a GROUP BY, and AP-aliased columns in filters and
 * ordering. Row readers tolerate missing or null columns by returning empty defaults.
 */
using System.ComponentModel;
using System.Data;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using GalraRo.Core;

namespace Enterprise.Datasets.Venda.ProdutosRemarcados;

/// <summary>
/// <para>Código: R002C</para>
/// <para>Descrição: Preços de Venda</para>
/// </summary>
[Relatorio("R002C")]
public class PrecoVendaDataSet : Dataset<PrecoVendaDataSet>
{
    #region Tipos
    /// <summary>
    /// Each value's Description becomes the ParamOrdenacao text, and ObterColunaOrdenacao maps it
    /// to ORDER BY columns; values outside this set fall back to the same ordering as Alfabetica.
    /// </summary>
    public enum TipoOrdenacaoProdutoRemarcadoPrecoDeVenda
    {
        [Description("Ordem Alfabética")]
        Alfabetica = 1,
        [Description("Ordem de Classe")]
        Classe = 2,
        [Description("Ordem de Fornecedor")]
        Fornecedor = 3,
        [Description("Ordem de Código")]
        Codigo = 4,
        [Description("Ordem de Referência")]
        Referencia = 5,
    }

    /// <summary>
    /// One report line; Produto and CodigoFabricante are mutually exclusive and filled according to
    /// the code-printing option, the other being "".
    /// </summary>
    public sealed class ObjetoFinalProdutoRemarcadoPrecoDeVenda
    {
        public string? CodigoFilial { get; set; }
        public string? Produto { get; set; }
        public string? CodigoFabricante { get; set; }
        public string? DescricaoProduto { get; set; }
        public DateTime? DataRemarcacao { get; set; }
        public string? Unidade { get; set; }
        public decimal PrecoAnterior { get; set; }
        public decimal PrecoAtualizado { get; set; }
        public decimal PrecoUltimaCompra { get; set; }
        public decimal DiferencaPercentual { get; set; }
        public string? Fornecedor { get; set; }
        public string? ClasseProduto { get; set; }
        public string? AreaVenda { get; set; }
    }
    #endregion

    #region Construtores
    public PrecoVendaDataSet(EnterpriseDBContext dbContext,
                             FiltrosRelatorioR002C filtros,
                             ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "18";
    }
    #endregion

    #region Propriedades de Filtros
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
    public FiltroIgual<string?> CodigoFilial { get; set; }
    public TipoOrdenacaoProdutoRemarcadoPrecoDeVenda Ordenacao { get; set; }
    public string? CondicaoFiltroClasseProduto { get; set; }
    public Filtro<string?> ClasseProduto { get; set; }
    public FiltroIgual<string?> ImprimirCodigoOuCodFabricante { get; set; }
    public FiltroIgual<string?> ImprimirDescricaoLonga { get; set; }
    public FiltroIn<int[]> ListaCodigoFornecedor { get; set; }
    public FiltroIn<string?[]> ListaCodigoProduto { get; set; }
    public FiltroIn<int[]> ListaAreaDeVenda { get; set; }
    #endregion

    #region Propriedades de Parâmetros
    [Parametro] public string? ParamClasseProduto { get; set; }
    [Parametro] public string? ParamCodigoFilial { get; set; }
    [Parametro] public string? ParamPeriodoData { get; set; }
    [Parametro] public string? ParamOrdenacao { get; set; }
    [Parametro] public string? ParamImprimirCodigoOuCodFabricante { get; set; }
    [Parametro] public string? ParamImprimirDescricaoLonga { get; set; }
    [Parametro] public string? ParamSelecionouCodigoFornecedor { get; set; }
    [Parametro] public string? ParamSelecionouCodigoProduto { get; set; }
    [Parametro] public string? ParamSelecionouAreaDeVenda { get; set; }
    [Parametro] public string? ParamListaAreaDeVenda { get; set; }
    [Parametro] public string? ParamListaCodigoFornecedor { get; set; }
    [Parametro] public string? ParamListaCodigoProduto { get; set; }
    #endregion

    #region Métodos
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;
        return true;
    }

    protected override void _InicializaFiltros()
    {
        FiltrosRelatorioR002C filtrosRelatorio = (FiltrosRelatorioR002C)Filtros;
        
        ListaAreaDeVenda              = new FiltroIn<int[]>(filtrosRelatorio.ListaAreaDeVenda, dbContext);
        ListaCodigoProduto            = new FiltroIn<string?[]>(filtrosRelatorio.ListaCodigoProduto, dbContext);
        ListaCodigoFornecedor         = new FiltroIn<int[]>(filtrosRelatorio.ListaCodigoFornecedor, dbContext);
        
        DataInicial                   = new FiltroMaiorOuIgual<DateTime?>(filtrosRelatorio.DataInicial);
        DataFinal                     = new FiltroMenorOuIgual<DateTime?>(filtrosRelatorio.DataFinal);
        CodigoFilial                  = new FiltroIgual<string?>(filtrosRelatorio.CodigoFilial);
        ImprimirCodigoOuCodFabricante = new FiltroIgual<string?>(filtrosRelatorio.ImprimirCodigoOuCodFabricante);
        ImprimirDescricaoLonga        = new FiltroIgual<string?>(filtrosRelatorio.ImprimirDescricaoLonga);
        CondicaoFiltroClasseProduto   = filtrosRelatorio.CondicaoFiltroClasseProduto;
        // The raw condition is kept in CondicaoFiltroClasseProduto and also paired with the class
        // value in a generic Filtro, whose Operador is shown in ParamClasseProduto and whose
        // ToSqlWhere is used in ObterWhere.
        ClasseProduto                 = new(filtrosRelatorio.CondicaoFiltroClasseProduto, filtrosRelatorio.ClasseProduto);
        Ordenacao                     = filtrosRelatorio.Ordenacao;
    }

    protected override void _InicializaParametros()
    {
        // A null filter counts as not filled through the ?? false fallback; Valor is a string
        // here, so Any() means at least one character, and the text becomes "Operador Valor",
        // otherwise "Não".
        ParamClasseProduto                 = (ClasseProduto?.FiltroPreenchido() ?? false) && ClasseProduto.Valor!.Any() ? $"{ClasseProduto.Operador} {ClasseProduto.Valor}" : "Não";
        ParamSelecionouAreaDeVenda         = (ListaAreaDeVenda?.FiltroPreenchido() ?? false) && ListaAreaDeVenda.Valor!.Any() ? "Sim" : "Não";
        ParamSelecionouCodigoFornecedor    = (ListaCodigoFornecedor?.FiltroPreenchido() ?? false) && ListaCodigoFornecedor.Valor!.Any() ? "Sim" : "Não";
        ParamSelecionouCodigoProduto       = (ListaCodigoProduto?.FiltroPreenchido() ?? false) && ListaCodigoProduto.Valor!.Any() ? "Sim" : "Não";
        // When the branch filter is filled and non-empty, the branch code itself is shown;
        // otherwise "Não".
        ParamCodigoFilial                  = (CodigoFilial?.FiltroPreenchido() ?? false) && CodigoFilial.Valor.Any() ? CodigoFilial.Valor : "Não";
        // The comparison is upper-cased, so "c" or "C" gives "Código Interno" and "f" or "F" gives
        // "Código Fabricante"; null or anything else gives "Não".
        ParamImprimirCodigoOuCodFabricante = ImprimirCodigoOuCodFabricante.Valor?.ToUpper() == "C" ? "Código Interno" : ImprimirCodigoOuCodFabricante.Valor?.ToUpper() == "F" ? "Código Fabricante" : "Não";
        ParamOrdenacao                     = EnumHelper.GetEnumDescription(Ordenacao);
        ParamImprimirDescricaoLonga        = (ImprimirDescricaoLonga?.FiltroPreenchido() ?? false) && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
        
        // Each missing end of the period is shown as the placeholder __/__/____, so with only
        // DataFinal set the text reads "__/__/____ até " followed by that date in dd/MM/yyyy.
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            ParamPeriodoData = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParamPeriodoData = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParamPeriodoData = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParamPeriodoData = "__/__/____ até __/__/____";
        }

        // These rely on the Selecionou flags computed above, so the lookups through dbContext run
        // only when a list was actually chosen; moving these lines before the flags would break
        // that.
        ParamListaAreaDeVenda       = ParamSelecionouAreaDeVenda == "Não" ? "Não" : MontarListaFiltro.NomesAreasDeVendas(dbContext, ListaAreaDeVenda);
        ParamListaCodigoFornecedor  = ParamSelecionouCodigoFornecedor == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, ListaCodigoFornecedor);
        ParamListaCodigoProduto     = ParamSelecionouCodigoProduto == "Não" ? "Não" : MontarListaFiltro.CodigosInternosProdutos(dbContext, ListaCodigoProduto);
    }

    public override ResultadoOperacao<PrecoVendaDataSet> _Carregar()
    {
        // The same filled-check picks the query shape and the price column, and the two must
        // agree, because the alias AP_PRECOVEN exists only in the area-of-sale query while
        // PRECOVEN comes from PR in the other.
        string consultaSql = ObterConsultaPrincipal(ListaAreaDeVenda?.FiltroPreenchido() ?? false);
        string colunaPrecoVen = (ListaAreaDeVenda?.FiltroPreenchido() ?? false) ? "AP_PRECOVEN" : "PRECOVEN";

        // Produto is read only when the option is "C" and CodigoFabricante only when it is "F",
        // case-insensitively. DiferencaPercentual is (PREVENFUT − current price) / current price ×
        // 100: a current price of 10 and a future price of 12 give 20. It is 0 when either price
        // is 0, which also avoids division by zero.
        var resultado = ExecutarSQL.DictAsObject(consultaSql, dbContext)
                .Select(row => new ObjetoFinalProdutoRemarcadoPrecoDeVenda
                {
                    CodigoFilial        = GetStringValue(row, "FILIAL"),
                    Produto             = ImprimirCodigoOuCodFabricante.Valor?.ToUpper() == "C" ? GetStringValue(row, "CODPRO") : "",
                    CodigoFabricante    = ImprimirCodigoOuCodFabricante.Valor?.ToUpper() == "F" ? GetStringValue(row, "CODPROFABRICANTE") : "",
                    DescricaoProduto    = GetStringValue(row, "DESCR"),
                    DataRemarcacao      = GetDateTimeValue(row, "DTULTREA"),
                    Unidade             = GetStringValue(row, "UNID1"),
                    PrecoAnterior       = GetDecimalValue(row, "PREVENANT"),
                    PrecoAtualizado     = GetDecimalValue(row, colunaPrecoVen),
                    PrecoUltimaCompra   = GetDecimalValue(row, "PRECOCOMP"),
                    DiferencaPercentual = GetDecimalValue(row, colunaPrecoVen) != 0 && GetDecimalValue(row, "PREVENFUT") != 0 ? 
                        ((GetDecimalValue(row, "PREVENFUT") - GetDecimalValue(row, colunaPrecoVen)) / GetDecimalValue(row, colunaPrecoVen)) * 100 : 0,
                    AreaVenda           = GetStringValue(row, "NOMEAREA"),
                    ClasseProduto       = GetStringValue(row, "CLASPROD"),
                    Fornecedor          = GetStringValue(row, "NOMEFOR")
                }).ToList();

        Dados = resultado;
        return ResultadoOperacao<PrecoVendaDataSet>.Sucesso(this);
    }

    public string ObterConsultaPrincipal(bool listaAreaVenda)
    {
        // The chosen expression is aliased DESCR in the SELECT but repeated verbatim in the GROUP
        // BY, since grouping needs the expression and not the alias.
        string descricaoSelect = ImprimirDescricaoLonga.Valor == "S" ? "CP.DESCRICAOLONGA" : "PR.DESCR";
        
        // NOMEFOR comes from a correlated subquery on the supplier code, so it stays out of
        // groupByComum while every other column listed here is also grouped.
        string comumSelect = $@"PR.CODPRO, PR.CLASPROD, PR.CODFOR, {descricaoSelect} AS DESCR, PR.UNID1, PR.PRECOVEN, 
                            PR.PREVENANT, PR.DV, CP.CODPROFABRICANTE, PE.VALORCOMPRA, PR.PRECOCOMP, 
                            PR.CODINTERNO, EM.OID OIDEMPRESA, IFE.FILIAL,
                            (SELECT NOME FROM ITEM WHERE OID=PR.CODFOR) AS NOMEFOR";

        string groupByComum = $@"PR.CODPRO, PR.CLASPROD, PR.CODFOR, {descricaoSelect}, PR.UNID1, PR.PRECOVEN, 
                                PR.PREVENANT, PR.DV, CP.CODPROFABRICANTE, PE.VALORCOMPRA, PR.PRECOCOMP, 
                                PR.CODINTERNO, EM.OID, IFE.FILIAL";

        string selectaprincipal, joinAux, groupByAux;

        // In area-of-sale mode each product is repeated for each of its AREAPRECAD rows, carrying
        // the area name, that area's last-change date, price and future price. The GROUP BY lists
        // every selected non-subquery column.
        if (listaAreaVenda)
        {
            string selectComAreaVenda = "IT.NOME AS NOMEAREA, AP.DTULTREA, AP.PRECOVEN AS AP_PRECOVEN, AP.PREVENFUT, AP.AREAVEND";
            selectaprincipal = $"SELECT {selectComAreaVenda}, {comumSelect}";

            joinAux = @"FROM PRODUTOCAD PR 
                            JOIN ITEMFILEST IFE ON PR.CODPRO = IFE.CODPRO 
                            JOIN FILIALCAD FIL ON IFE.FILIAL = FIL.FILIAL 
                            JOIN EMPRESACAD EM ON FIL.OIDEMPRESA = EM.OID 
                            JOIN AREAPRECAD AP ON PR.CODPRO = AP.CODPRO 
                            JOIN ITEM IT ON IT.OID = AP.AREAVEND";

            groupByAux = $@"GROUP BY AP.AREAVEND, IT.NOME, {groupByComum}, 
                            AP.DTULTREA, AP.PRECOVEN, AP.PREVENFUT";
        }
        else
        {
            // Without areas, the constant 0 AS AREAVEND and '' AS NOMEAREA keep the result columns
            // the row mapping reads, and dates and future price come from PRODUTOCAD. No grouping
            // is applied.
            string selectSemAreaVenda = "PR.DTULTREA, PR.PREVENFUT, 0 AS AREAVEND, '' AS NOMEAREA";
            selectaprincipal = $"SELECT {selectSemAreaVenda}, {comumSelect}";

            joinAux = @"FROM PRODUTOCAD PR 
                            JOIN ITEMFILEST IFE ON PR.CODPRO = IFE.CODPRO 
                            JOIN FILIALCAD FIL ON IFE.FILIAL = FIL.FILIAL 
                            JOIN EMPRESACAD EM ON FIL.OIDEMPRESA = EM.OID";

            groupByAux = "";
        }

        string orderBy = $@"ORDER BY {ObterColunaOrdenacao(Ordenacao, listaAreaVenda)}";

        // The PESQUISA join is limited to the single newest record for the same product and
        // supplier, newest CRIADOEM first with OID as a tie-breaker, so it cannot multiply rows;
        // without a match VALORCOMPRA is null. The WHERE comes after all joins, which lets it
        // reference FIL and, in area mode, AP.
        string sqlBase = $@"{selectaprincipal}
                    {joinAux}
                    LEFT JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = PR.CODPRO 
                    LEFT JOIN PESQUISA PE ON PE.CODIGOEXTERNO = PR.CODPRO 
                        AND PE.OID IN (SELECT TOP 1 PQ.OID FROM PESQUISA PQ 
                                    WHERE PQ.CODIGOEXTERNO = PR.CODPRO 
                                        AND PQ.RFORNECEDOR = PR.CODFOR
                                    ORDER BY PQ.CRIADOEM DESC, PQ.OID DESC) 
                    {ObterWhere()}
                    {groupByAux}
                    {orderBy}";

        return sqlBase;
    }

    /// <summary>
    /// Each filled filter adds one condition. The date filters target AP.DTULTREA only in area
    /// mode, and AP.AREAVEND is added only then, matching the joins present in
    /// ObterConsultaPrincipal. Conditions are joined by a newline plus AND, and with none the
    /// result is an empty string.
    /// </summary>
    public string ObterWhere()
    {
        var conditions = new List<string>();

        if (ClasseProduto?.FiltroPreenchido() ?? false)
            conditions.Add(ClasseProduto.ToSqlWhere("PR.CLASPROD"));
        if (ListaCodigoFornecedor?.FiltroPreenchido() ?? false)
            conditions.Add(ListaCodigoFornecedor.ToSqlWhere("PR.CODFOR"));
        if (ListaCodigoProduto?.FiltroPreenchido() ?? false)
            conditions.Add(ListaCodigoProduto.ToSqlWhere("PR.CODPRO"));
        if (DataInicial?.FiltroPreenchido() ?? false)
            conditions.Add(DataInicial.ToSqlWhere(ListaAreaDeVenda?.FiltroPreenchido() ?? false ? "AP.DTULTREA" : "PR.DTULTREA"));
        if (DataFinal?.FiltroPreenchido() ?? false)
            conditions.Add(DataFinal.ToSqlWhere(ListaAreaDeVenda?.FiltroPreenchido() ?? false ? "AP.DTULTREA" : "PR.DTULTREA"));
        if (CodigoFilial?.FiltroPreenchido() ?? false)
            conditions.Add(CodigoFilial.ToSqlWhere("FIL.FILIAL"));
        if (ListaAreaDeVenda?.FiltroPreenchido() ?? false)
            conditions.Add(ListaAreaDeVenda.ToSqlWhere("AP.AREAVEND"));
        
        return conditions.Any() ? " WHERE " + string.Join(Environment.NewLine + " AND ", conditions) : string.Empty;
    }

    /// <summary>
    /// The names are the SELECT aliases, and in area mode NOMEAREA is added so each area's rows
    /// stay together; for Classe it follows CLASPROD, giving "CLASPROD, NOMEAREA, DESCR". Codigo
    /// uses CODPRO only when the option is exactly "C", otherwise CODINTERNO.
    /// </summary>
    public string ObterColunaOrdenacao(TipoOrdenacaoProdutoRemarcadoPrecoDeVenda tipo, bool listaAreaVenda)
    {
        return tipo switch
        {
            TipoOrdenacaoProdutoRemarcadoPrecoDeVenda.Classe     => listaAreaVenda ? "CLASPROD, NOMEAREA, DESCR" : "CLASPROD, DESCR",
            TipoOrdenacaoProdutoRemarcadoPrecoDeVenda.Fornecedor => listaAreaVenda ? "NOMEFOR, NOMEAREA, DESCR" : "NOMEFOR, DESCR",
            TipoOrdenacaoProdutoRemarcadoPrecoDeVenda.Alfabetica => listaAreaVenda ? "NOMEAREA, DESCR" : "DESCR",
            TipoOrdenacaoProdutoRemarcadoPrecoDeVenda.Codigo     => listaAreaVenda ? 
                                                                    "NOMEAREA, " + (ImprimirCodigoOuCodFabricante.Valor == "C" ? "CODPRO" : "CODINTERNO") :
                                                                    (ImprimirCodigoOuCodFabricante.Valor == "C" ? "CODPRO" : "CODINTERNO"),
            TipoOrdenacaoProdutoRemarcadoPrecoDeVenda.Referencia => listaAreaVenda ? "NOMEAREA, CODINTERNO" : "CODINTERNO",
            _                                                    => listaAreaVenda ? "NOMEAREA, DESCR" : "DESCR"
        };
    }

    /// <summary>
    /// A missing key or null value yields "", and other values are converted with ToString and
    /// trimmed, so fixed-width padding is dropped.
    /// </summary>
    private string GetStringValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return "";
        return row[key].ToString().Trim();
    }

    /// <summary>
    /// A missing key or null yields 0, which also makes the percentage calculation in _Carregar
    /// fall back to 0.
    /// </summary>
    private decimal GetDecimalValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
        return Convert.ToDecimal(row[key]);
    }

    private int GetIntValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
        return Convert.ToInt32(row[key]);
    }

    /// <summary>
    /// A missing key or null yields null rather than a default date, so the report can leave the
    /// remark date blank.
    /// </summary>
    private DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return null;
        return Convert.ToDateTime(row[key]);
    }
    #endregion
}
