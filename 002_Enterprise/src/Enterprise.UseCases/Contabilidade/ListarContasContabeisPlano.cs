/*
 * Lists the ledger accounts of one chart of accounts, either as a whole list or as one page. Both
 * public entry points store the database context in a field, run the same validation pipeline,
 * then build the same SQL text, and differ only in how the rows are fetched. The query joins each
 * account to its main group item, applies the optional filters from the input and sorts by the
 * hierarchy mask.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Contabilidade;

public record ListarContasContabeisPlanoInput
{
    public int PlanoDeContasOid { get; set; }
    public bool SomenteAnaliticas { get; set; } = false;
    public bool SomenteAceitamLancamentoManual { get; set; } = false;
    public int[] GrupoPrincipalOid { get; set; }
    public string HierarquiaInicial { get; set; }
    public string HierarquiaFinal { get; set; }
    public string HierarquiaSuperior { get; set; }
    public int? NumeroPagina { get; set; }
    public int? TamanhoPagina { get; set; }
    public DateTime? DataHoraConsulta { get; set; } = null;
}

public class ListarContasContabeisPlano
{
    /// <summary>
    /// Overwritten by each Executar or ExecutarPaginado call and read by the fetch methods, so
    /// calling those methods directly needs it to be set first.
    /// </summary>
    protected EnterpriseDBContext _dbContext;

    public ResultadoOperacao<List<ListarContasContabeisPlanoOutput>> Executar(ListarContasContabeisPlanoInput input, EnterpriseDBContext dbContext)
    {
        _dbContext = dbContext;

        // The lambdas ignore their argument and work on the captured input instead.
        return ExecutarParaObterResultadoOperacao.Executar(input: input,
            executarValidacoes: _ => { return _ExecutarValidacoes(input: input); },
            funcaoOperacao: _ => { return _BuscarNoBanco(input: input); });
    }

    public ResultadoOperacao<PagedResult<ListarContasContabeisPlanoOutput>> ExecutarPaginado(ListarContasContabeisPlanoInput input, EnterpriseDBContext dbContext)
    {
        _dbContext = dbContext;

        return ExecutarParaObterResultadoOperacao.Executar(input: input,
            executarValidacoes: _ => { return _ExecutarValidacoes(input: input); },
            funcaoOperacao: _ => { return _BuscarNoBancoPaginado(input: input); });
    }

    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarContasContabeisPlanoInput input)
    {
        return
            new PipelineValidacoes<bool>(Dados: true)
            .Adicionar(validacaoFn: _ => { return input != null; }, mensagem: "Input não foi informado.")
            .Adicionar(validacaoFn: _ => { return input.PlanoDeContasOid > 7; }, mensagem: "Plano de Contas não foi informado.")
            .Executar();
    }

    public PagedResult<ListarContasContabeisPlanoOutput> _BuscarNoBancoPaginado(ListarContasContabeisPlanoInput input)
    {
        var sqlBuilder = _MontarSelect(input: input);

        // A null page number or page size is passed on as 0 through GetValueOrDefault.
        var dados = sqlBuilder.BuscarDadosPaginados<ListarContasContabeisPlanoOutput>(numeroPagina: input.NumeroPagina.GetValueOrDefault(), tamanhoPagina: input.TamanhoPagina.GetValueOrDefault(), dbContext: _dbContext);

        return dados;
    }

    public List<ListarContasContabeisPlanoOutput> _BuscarNoBanco(ListarContasContabeisPlanoInput input)
    {
        var sqlBuilder = _MontarSelect(input: input);

        var dados = sqlBuilder.BuscarDados<ListarContasContabeisPlanoOutput>(dbContext: _dbContext);

        return dados;
    }
    /// <summary>
    /// The hierarchy bounds and the parent prefix have their dots removed before being compared
    /// against HierarquiaNumero, for example "1.01.02" becomes "10102", while null inputs stay null
    /// through the ?. operator. DataHoraConsulta keeps only accounts created strictly before that
    /// moment.
    /// </summary>
    public SqlTextBuilder _MontarSelect(ListarContasContabeisPlanoInput input)
    {
        var sqlBuilder = new SqlTextBuilder();

        // @formatter:off
        sqlBuilder.Adicionar("SELECT CC.Oid, CC.Nome, CC.HierarquiaMascara, CC.HierarquiaNumero, CC.CodigoReduzido, ")
            .Adicionar("CC.PeriodoInicial, CC.PeriodoFinal, CC.Analitica, ")
            .Adicionar("CC.GRUPOPRINCIPAL GrupoPrincipalOid, G.Nome GrupoPrincipal ")
            .Adicionar("FROM CONTACONTABIL_R CC (NOLOCK) ")
            .Adicionar(" LEFT JOIN ITEM G (NOLOCK) ON G.OID = CC.GRUPOPRINCIPAL ")
            .Adicionar("WHERE CC.OID > 7 ")
            .AdicionarAndCondicaoOID("CC.RPLANODECONTAS", input.PlanoDeContasOid)
            .AdicionarAndCondicaoIn("CC.GRUPOPRINCIPAL", input.GrupoPrincipalOid)
            .AdicionarAndCondicaoFaixaHierarquia("CC.HIERARQUIANUMERO", input.HierarquiaInicial?.Replace(".", ""), input.HierarquiaFinal?.Replace(".", ""))
            .AdicionarAndCondicao("CC.CRIADOEM", input.DataHoraConsulta, "<")
            .AdicionarAndCondicao("CC.HIERARQUIANUMERO", input.HierarquiaSuperior?.Replace(".", ""), "LIKE");

        // Apenas analíticas
        if (input.SomenteAnaliticas == true)
        {
            // Appended as raw text after the helper conditions, and only when the flag is true.
            sqlBuilder.Adicionar("AND CC.ANALITICA = 1");
        }
        
        // Apenas as contas que aceitam lançamentos manuais
        if (input.SomenteAceitamLancamentoManual == true)
        {
            sqlBuilder.Adicionar("AND CC.LANCAMENTOMANUAL = 1");
        }

        // Must be the last clause added, since any AND condition appended after ORDER BY would
        // produce invalid SQL.
        sqlBuilder.Adicionar("ORDER BY CC.HierarquiaMascara");
        // @formatter:on

        return sqlBuilder;
    }
}
