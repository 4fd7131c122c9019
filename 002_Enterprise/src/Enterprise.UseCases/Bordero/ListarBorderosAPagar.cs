/*
 * Builds and runs a SQL Server query that lists borderôs tied to payables of the user's authorized
 * branches, either as one full list or one page at a time. Both public entry points run the same
 * validation pipeline and a fetch method. Both fetch methods build their SQL through
 * _MontarSelect, which filters by situation, number or number range, and date or date range. In
 * paged mode it also adds a creation-time cutoff. Columns map onto ListarBorderosAPagarOutput by
 * alias.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;

using GalraRo.Core;

namespace Enterprise.UseCases.Bordero;

public class ListarBorderosAPagar
{
    /// <summary>
    /// Feeds both the access check in validation and the branch Oids that restrict the query.
    /// </summary>
    private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

    public ListarBorderosAPagar(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
    {
        _autorizacaoUsuario = autorizacaoUsuarioServices;
    }

    public ResultadoOperacao<List<ListarBorderosAPagarOutput>> Executar(ListarBorderosAPagarInput input, EnterpriseDBContext dbContext)
    {
        return ExecutarParaObterResultadoOperacao.Executar(input,
            entrada => _ExecutarValidacoes(input, dbContext),
            entrada => _BuscarNoBanco(input, dbContext));
    }

    public ResultadoOperacao<PagedResult<ListarBorderosAPagarOutput>> ExecutarPaginado(ListarBorderosAPagarInput input, EnterpriseDBContext dbContext)
    {
        return ExecutarParaObterResultadoOperacao.Executar(input,
            entrada => _ExecutarValidacoes(input, dbContext),
            entrada => _BuscarNoBancoPaginado(input, dbContext));
    }

    /// <summary>
    /// The pipeline allows a single Numero or the NumeroInicial/NumeroFinal range, not both. It
    /// keeps every number within 0 to 999999, which fits the six-digit padding used in
    /// _MontarSelect. It allows DataBordero or the date range, not both, and requires each range in
    /// non-decreasing order. Zero leaves a number filter unset.
    /// </summary>
    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarBorderosAPagarInput input, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<bool>().Adicionar(_ => input != null, "Input não foi informado.")
                                             .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialOid))
                                             .Adicionar(_ => input.Numero <= 0 || (input.NumeroInicial == 0 && input.NumeroFinal == 0), "Número e Número Inicial e Final não podem ser informados juntos.")
                                             .Adicionar(_ => { int numero = input.Numero; return numero >= 0 && numero <= 999999; }, "Número é inválido.")
                                             .Adicionar(_ => { int numero = input.NumeroInicial; return numero >= 0 && numero <= 999999; }, "Número Inicial é inválido.")
                                             .Adicionar(_ => { int numero = input.NumeroFinal; return numero >= 0 && numero <= 999999; }, "Número Final é inválido.")
                                             .Adicionar(_ => input.DataBordero.PossuiValor() == false || (input.DataBorderoInicial.PossuiValor() == false && input.DataBorderoFinal.PossuiValor() == false), "Data Borderô e Data Inicial e Final não podem ser informadas juntos.")
                                             .Adicionar(_ => Validadores.ValidarPeriodo(input.DataBorderoInicial, input.DataBorderoFinal, false), "Data Borderô Inicial não pode ser maior que Data Borderô Final.")
                                             .Adicionar(_ => Validadores.ValidarFaixaNumeracao(input.NumeroInicial, input.NumeroFinal), "Número Inicial não pode ser maior que Número Final.")
                                             .Executar();
    }    

    public PagedResult<ListarBorderosAPagarOutput> _BuscarNoBancoPaginado(ListarBorderosAPagarInput input, EnterpriseDBContext dbContext)
    {
        // When the caller omits paging values, the query fetches page 1 with 100 rows.
        int numeroPagina = input.NumeroPagina.HasValue ? input.NumeroPagina.Value : 1;
        int tamanhoPagina = input.TamanhoPagina.HasValue ? input.TamanhoPagina.Value : + 100;
        var sql = new SqlTextBuilder();
        _MontarSelect(input, sql, paginado:true);

        var result = sql.BuscarDadosPaginados<ListarBorderosAPagarOutput>(numeroPagina, tamanhoPagina, dbContext);

        return result;
    }

    public List<ListarBorderosAPagarOutput> _BuscarNoBanco(ListarBorderosAPagarInput input, EnterpriseDBContext dbContext)
    {
        var sql = new SqlTextBuilder();
        _MontarSelect(input, sql, paginado:false);

        var lista = sql.BuscarDados<ListarBorderosAPagarOutput>(dbContext);
        return lista;
    }

    public void _MontarSelect(ListarBorderosAPagarInput input, SqlTextBuilder sql, bool paginado)
    {
        // The branch list is fetched before the SQL is built and is used by the IN condition of
        // the closing subquery.
        var filiaisAutorizadas = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(input?.FilialOid); 

        // Converting to a style-121 VARCHAR(10) and back keeps only yyyy-mm-dd, dropping the time
        // part of DATADECRIACAO.
        sql.Adicionar("SELECT B.Oid, B.Nome AS Numero, B.Codigo, CONVERT(DATETIME,CONVERT(VARCHAR(10),B.DATADECRIACAO,121),121) DataBordero, ")
           .Adicionar("S.Nome Situacao ")
           .Adicionar("FROM BORDERO_R B (NOLOCK)")
           .Adicionar(" LEFT JOIN ITEM S (NOLOCK) ON S.OID = B.RSITUACAO")
           .Adicionar("WHERE B.OID > 7")
           .AdicionarAndCondicaoOID("B.RSITUACAO", input.SituacaoOid);

        // B.NOME holds the number as text, so values are zero-padded to six characters to make
        // string comparison follow numeric order. For example, 42 becomes 000042 and sorts below
        // 000100, as 42 < 100. The range is used only when Numero is 0.
        if (input.Numero > 0)
        {
            sql.AdicionarAndCondicao("B.NOME", input.Numero.ToString().PadLeft(6, '0'), "=");
        }
        else
        {
            if (input.NumeroInicial > 0)
                sql.AdicionarAndCondicao("B.NOME", input.NumeroInicial.ToString().PadLeft(6, '0'), ">=");

            if (input.NumeroFinal > 0)
                sql.AdicionarAndCondicao("B.NOME", input.NumeroFinal.ToString().PadLeft(6, '0'), "<=");
        }

        // A single date becomes a period whose start and end are the same truncated day.
        if (input.DataBordero.PossuiValor())
        {
            sql.AdicionarAndCondicaoPeriodo("B.DATADECRIACAO", input.DataBordero.Value.Truncar(), input.DataBordero.Value.Truncar(), true);
        }
        else
        {
            sql.AdicionarAndCondicaoPeriodo("B.DATADECRIACAO", input.DataBorderoInicial, input.DataBorderoFinal, true);
        }

        // Only paged calls apply this cutoff. Rows created after DataHoraConsulta are left out, so
        // newly created borderôs do not shift later pages.
        if (paginado && input.DataHoraConsulta.PossuiValor())
        {
            sql.ParametrosSql.Add("@DataHoraConsulta", input.DataHoraConsulta);
            sql.Adicionar("AND B.CRIADOEM <= @DataHoraConsulta");
        }

        // Keeps only borderôs whose group holds a payable with RDESTINATARIO among the authorized
        // branch Oids. The closing "))" ends both nested subqueries.
        sql.Adicionar("AND B.OID IN (SELECT DISTINCT RBORDERO ")
            .Adicionar("              FROM GRUPODEBORDERO GB (NOLOCK) ")
            .Adicionar("              WHERE GB.OID IN (SELECT DISTINCT RGRUPODEBORDERO ")
            .Adicionar("                               FROM CONTAAPAGAR_R CP ")
            .Adicionar("                               WHERE ")
            .ConcatenarCondicaoIn("CP.RDESTINATARIO", filiaisAutorizadas)
            .Concatenar("))");

        // Sorting descending on the padded number lists the highest numbers first.
        sql.Adicionar("ORDER BY B.NOME DESC");
    }
}

public record ListarBorderosAPagarInput
{
    public int SituacaoOid { get; set; }
    public int Numero { get; set; }
    public int NumeroInicial { get; set; }
    public int NumeroFinal { get; set; }
    public DateTime? DataBordero { get; set; }
    public DateTime? DataBorderoInicial { get; set; }
    public DateTime? DataBorderoFinal { get; set; }
    public int[] FilialOid { get; set; }
    public int? NumeroPagina { get; set; }
    public int? TamanhoPagina { get; set; }
    public DateTime? DataHoraConsulta { get; set; }

}
/// <summary>
/// Numero is a string because it is read from B.Nome and keeps its leading zeros. DataBordero
/// carries only the date part.
/// </summary>
public record ListarBorderosAPagarOutput
{
    public int Oid { get; set; }
    public string Numero { get; set; }
    public DateTime DataBordero { get; set; }
    public string Situacao { get; set; }
}
