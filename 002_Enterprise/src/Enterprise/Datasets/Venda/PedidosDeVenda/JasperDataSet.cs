/*
 * Loads the rows of codsen, nomeaut and cargo from SENHVENCAD as ObjetoFinalJasper objects,
 * optionally narrowed by an equality filter on libbloq. The FiltroJasper input is wrapped into the
 * Libbloq filter, which then drives both the displayed ParamLIbBloq text and the WHERE clause.
 * _Carregar joins the fixed base query with CondicoesDaConsulta and stores the mapped list in
 * Dados.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Venda.PedidosDeVenda;

public record FiltroJasper
{
    public string? Libbloq { get; set; }
}

public class JasperDataSet : Dataset<JasperDataSet>
{
    #region Construtores
    public JasperDataSet(EnterpriseDBContext dbContext, FiltroJasper filtros, ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
    }
    #endregion

    #region Propriedades de Filtros
    public FiltroIgual<string?> Libbloq { get; set; }
    #endregion

    #region Propriedades de Parâmetros
    [Parametro]
    public string? ParamTesteJasper { get; set; }
    [Parametro]
    public string? ParamLIbBloq { get; set; }
    #endregion

    #region Métodos
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;
        return true;
    }

    protected override void _InicializaFiltros()
    {
        // The cast throws InvalidCastException if the dataset was built with a filter object of
        // another type.
        FiltroJasper filtrosJasper = (FiltroJasper)Filtros;
        Libbloq = new FiltroIgual<string?>(filtrosJasper.Libbloq);
    }

    protected override void _InicializaParametros()
    {
        ParamTesteJasper = "Teste Landia de Jasper";
        // Only the exact value "S" yields "Sim"; null, lowercase "s" or any other text yields
        // "Não".
        ParamLIbBloq = Libbloq.Valor == "S" ? "Sim" : "Não";
    }

    /// <summary>
    /// Carrega o DataSet com os dados do relatório.
    /// </summary>
    /// <returns>DataSet com os dados carregados ou falha na operação.</returns>
    public override ResultadoOperacao<JasperDataSet> _Carregar()
    {
        string consultaSql = $"{ObterConsultaBase()} {CondicoesDaConsulta()}";

        // Each dictionary row becomes one ObjetoFinalJasper, with the lowercase column names
        // matching the aliases in ObterConsultaBase.
        var resultado = Enterprise.DB.ExecutarSQL.DictAsObject(consultaSql, dbContext).Select(row => new ObjetoFinalJasper
        {
            CodigoSenha     = (string)row["codsen"],
            NomeAutorizador = (string)row["nomeaut"],
            Cargo           = (string)row["cargo"],
        }).ToList();

        Dados = resultado;
        return ResultadoOperacao<JasperDataSet>.Sucesso(this);
    }

    public string CondicoesDaConsulta()
    {
        List<string> where = new List<string>();

        // With no filled filter the list stays empty, and the method returns an empty string so
        // the base query runs unfiltered.
        if (FiltroDefinido(Libbloq))
            where.Add(Libbloq.ToSqlWhere("libbloq"));

        if (!where.Any())
            return string.Empty;

        // With the single libbloq condition, the result is " WHERE " followed by that condition,
        // with no AND.
        string condicoes = " WHERE " + string.Join(" AND ", where);
        return condicoes;
    }

    protected static string ObterConsultaBase()
    {
        return @"select codsen, nomeaut , cargo from SENHVENCAD ";
    }
    #endregion
}

public sealed class ObjetoFinalJasper
{
    public string? CodigoSenha { get; set; }
    public string? NomeAutorizador { get; set; }
    public string? Cargo { get; set; }
}
