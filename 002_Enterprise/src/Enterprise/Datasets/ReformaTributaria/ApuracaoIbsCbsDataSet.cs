/*
 * Builds the data for report R002D: it checks the date filters, wraps the raw filter input into
 * filter objects and display parameters, then loads up to six groups of tax rows plus a one-row
 * summary. _InicializaFiltros sets the filter properties, and both _InicializaParametros and every
 * Obter* query read those properties, so the filters must be set first. _Carregar chooses which
 * queries to run from the three "only" flags and passes the resulting lists to CalcularApuracao.
 * The six lists and the summary are then stored in the base's Dados slots. Each Obter* method
 * builds a WHERE clause from fixed conditions plus the optional filters, runs raw SQL, maps
 * dictionary rows through the Get*Value helpers, and marks its final row with UltimaLinha "Sim".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Enterprise.DB;
using Microsoft.IdentityModel.Tokens;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;

namespace Enterprise.Datasets.ReformaTributaria;

/// <summary>
/// Report dataset. The public filter objects and [Parametro] strings are its shared state: the init
/// methods write them and the query and load methods read them.
/// </summary>
[Relatorio("R002D")]
public class ApuracaoIbsCbsDataSet : Dataset<ApuracaoIbsCbsDataSet>
{
    /// <summary>
    /// Hands the context, the R002D filter input and the fixed parameters to the base dataset, and
    /// fixes the access menu code for this report.
    /// </summary>
    public ApuracaoIbsCbsDataSet(Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR002D filtros, Enterprise.Datasets.Lib.ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        this.CodigoMenuAcesso = "26";
    }

    // Filtros
    public FiltroIn<string[]> ListaFiliais { get; set; }
    /// <summary>
    /// Inclusive lower date bound. Each query applies it to a different column: DTCHEG for goods
    /// entries, DO.EMISSAO for service entries, DTEMIS for goods exits, and DHAUTORIZACAO for
    /// events and service exits.
    /// </summary>
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
    /// <summary>
    /// Inclusive upper date bound. It uses the same per-query columns as DataInicial, so one period
    /// can select rows by arrival, emission or authorization date depending on the group.
    /// </summary>
    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
    /// <summary>
    /// Tpo filter. It matches NF.TPO in the goods and event queries and TPO.HIERARQUIANUMERO in the
    /// service queries.
    /// </summary>
    public FiltroIn<string[]> ListaTpos { get; set; }
    /// <summary>
    /// Supplier filter. Only the three entry-side queries use it (goods entries, service entries,
    /// credit-reversal events), and each matches a different column.
    /// </summary>
    public FiltroIn<int[]> ListaFornecedores { get; set; }
    /// <summary>
    /// Client filter. Only the three exit-side queries use it, matching NF.CODCLIE or PS.OID.
    /// </summary>
    public FiltroIn<int[]> ListaClientes { get; set; }
    /// <summary>
    /// When its value is exactly "S", each query adds a condition requiring at least one positive
    /// tax amount.
    /// </summary>
    public FiltroIgual<string> ApenasNotasComDestaqueCbsIbsIs { get; set; }
    /// <summary>
    /// This flag and the next two are compared with "S". If any of the three is "S", _Carregar
    /// loads only the groups whose flag is set.
    /// </summary>
    public FiltroIgual<string> ApenasEntradas { get; set; }
    public FiltroIgual<string> ApenasSaidas { get; set; }
    public FiltroIgual<string> ApenasEventos { get; set; }

    // Parâmetros
    [Parametro]
    public string ParamSelecionouFilial { get; set; }

    /// <summary>
    /// Each [Parametro] string is filled only in _InicializaParametros, with "Sim"/"Não", a
    /// formatted period, or a list of names.
    /// </summary>
    [Parametro]
    public string ParamDataInicial { get; set; }

    [Parametro]
    public string ParamDataFinal { get; set; }

    [Parametro]
    public string ParamSelecionouTpo { get; set; }

    [Parametro]
    public string ParamSelecionouFornecedor { get; set; }

    [Parametro]
    public string ParamSelecionouCliente { get; set; }

    [Parametro]
    public string ParamApenasNotasComDestaqueCbsIbsIs { get; set; }

    [Parametro]
    public string ParamSelecionouApenasEntradas { get; set; }

    [Parametro]
    public string ParamSelecionouApenasSaidas { get; set; }

    [Parametro]
    public string ParamSelecionouApenasEventos { get; set; }

    /// <summary>
    /// Holds the names looked up by MontarListaFiltro when the filter is defined, and holds "Não"
    /// otherwise.
    /// </summary>
    [Parametro]
    public string ParamListaFiliaisSelecionadas { get; set; }

    [Parametro]
    public string ParamListaTposSelecionados { get; set; }

    [Parametro]
    public string ParamListaFornecedoresSelecionados { get; set; }

    [Parametro]
    public string ParamListaClientesSelecionados { get; set; }

    /// <summary>
    /// Period shown on the report, for example "&lt;start&gt; até &lt;end&gt;". An undefined side
    /// appears as __/__/____.
    /// </summary>
    [Parametro]
    public string ParamPeriodo { get; set; }


    /// <summary>
    /// Runs the input rules through PipelineValidacoes. Both dates are required and must form a
    /// valid period. On failure it returns false and sets erroSistema to code E000A, whose message
    /// template receives the pipeline's message under the %mensagem key.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        // The out parameter must be assigned on every path. It stays null when the data is valid.
        erroSistema = null;
        // Filtros is expected to hold the R002D input type. Any other type makes this cast throw
        // InvalidCastException.
        var filtrosInput = (FiltrosRelatorioR002D)Filtros;

        var resultado = new PipelineValidacoes<FiltrosRelatorioR002D>(filtrosInput)
            .Adicionar(p => p != null, "Filtros de entrada inválidos.")
            .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicial), "Informe a Data Inicial.")
            .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinal), "Informe a Data Final.")
            .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicial, p.DataFinal, false), "Data de Período inválido.")
            .Executar();

        // Wraps the single pipeline message in the generic E000A error text instead of returning
        // it raw.
        if (!resultado.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    ["%mensagem"] = resultado.Mensagem!
                })
            };
        }

        // The caller gets the same validity flag the pipeline produced, so the bool result and
        // erroSistema are always consistent.
        return resultado.DadosValidos;
    }

    /// <summary>
    /// Wraps each raw input field in its comparison object. The list filters receive dbContext and
    /// the date and flag filters do not. Every later step reads these properties, so this must run
    /// before parameters are built or queries are run.
    /// </summary>
    protected override void _InicializaFiltros()
    {
        // Uses the same cast as in validation, so a mismatched input type fails here too.
        var filtrosInput = (FiltrosRelatorioR002D)Filtros;

        this.ListaFiliais = new FiltroIn<string[]>(filtrosInput.ListaFiliais, dbContext);
        this.DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtrosInput.DataInicial);
        this.DataFinal = new FiltroMenorOuIgual<DateTime?>(filtrosInput.DataFinal);
        this.ListaTpos = new FiltroIn<string[]>(filtrosInput.ListaTpos, dbContext);
        this.ListaFornecedores = new FiltroIn<int[]>(filtrosInput.ListaFornecedores, dbContext);
        this.ListaClientes = new FiltroIn<int[]>(filtrosInput.ListaClientes, dbContext);
        this.ApenasNotasComDestaqueCbsIbsIs = new FiltroIgual<string>(filtrosInput.ApenasNotasComDestaqueCbsIbsIs);
        this.ApenasEntradas = new FiltroIgual<string>(filtrosInput.ApenasEntradas);
        this.ApenasSaidas = new FiltroIgual<string>(filtrosInput.ApenasSaidas);
        this.ApenasEventos = new FiltroIgual<string>(filtrosInput.ApenasEventos);
    }

    /// <summary>
    /// Turns the filter objects into display text. List filters become "Sim" when FiltroDefinido is
    /// true. Flag filters become "Sim" only when Valor equals "S" exactly, so "s" or "Sim" as input
    /// display "Não".
    /// </summary>
    protected override void _InicializaParametros()
    {
        this.ParamSelecionouFilial = FiltroDefinido(this.ListaFiliais) ? "Sim" : "Não";
        this.ParamSelecionouTpo = FiltroDefinido(this.ListaTpos) ? "Sim" : "Não";
        this.ParamSelecionouFornecedor = FiltroDefinido(this.ListaFornecedores) ? "Sim" : "Não";
        this.ParamSelecionouCliente = FiltroDefinido(this.ListaClientes) ? "Sim" : "Não";
        // The null-conditional makes a null filter object compare as not equal to "S", giving
        // "Não" rather than an exception.
        this.ParamApenasNotasComDestaqueCbsIbsIs = ApenasNotasComDestaqueCbsIbsIs?.Valor == "S" ? "Sim" : "Não";
        this.ParamSelecionouApenasEntradas = ApenasEntradas?.Valor == "S" ? "Sim" : "Não";
        this.ParamSelecionouApenasSaidas = ApenasSaidas?.Valor == "S" ? "Sim" : "Não";
        this.ParamSelecionouApenasEventos = ApenasEventos?.Valor == "S" ? "Sim" : "Não";

        // Período
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            // Both bounds are formatted dd/MM/yyyy. The three branches below cover a missing
            // start, a missing end, or both, putting the __/__/____ placeholder on each missing
            // side.
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            // Reached only when neither date filter is defined, so both sides show the
            // placeholder.
            ParamPeriodo = "__/__/____ até __/__/____";
        }

        // Lista de filtros
        this.ParamListaFiliaisSelecionadas = FiltroDefinido(this.ListaFiliais)? MontarListaFiltro.NomesFiliais(dbContext, this.ListaFiliais) : "Não";
        // Tpo names are looked up by hierarchy number, the same key the goods queries use to join
        // TPO_R.
        this.ParamListaTposSelecionados = FiltroDefinido(this.ListaTpos) ? MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, this.ListaTpos) : "Não";
        this.ParamListaFornecedoresSelecionados = FiltroDefinido(this.ListaFornecedores) ? MontarListaFiltro.NomesFornecedores(dbContext, this.ListaFornecedores) : "Não";
        this.ParamListaClientesSelecionados = FiltroDefinido(this.ListaClientes) ? MontarListaFiltro.NomesClientes(dbContext, this.ListaClientes) : "Não";

    }
    /// <summary>
    /// Loads the report groups and the summary. Every list starts empty, so a group that is not
    /// selected reaches CalcularApuracao and its Dados slot as an empty list, not null, and adds 0
    /// to every total.
    /// </summary>
    public override ResultadoOperacao<ApuracaoIbsCbsDataSet> _Carregar()
    {
        List<Entradas> entradas = new List<Entradas>();
        List<EntradasDeServicosDiversos> entradasDeServicosDiversos = new List<EntradasDeServicosDiversos>();
        List<EventosDeEstornosDeCreditos> eventosDeEstornosDeCreditos = new List<EventosDeEstornosDeCreditos>();
        List<Saidas> saidas = new List<Saidas>();
        List<SaidasServicos> saidasDeServicos = new List<SaidasServicos>();
        List<EventosDeEstornoDebitos> eventosDeEstornoDebitos = new List<EventosDeEstornoDebitos>();

        // True when at least one "only" flag is "S". Without any flag all six groups load.
        bool apenasEntradasOuSaidasOuEventos = ApenasEntradas?.Valor == "S" || ApenasSaidas?.Valor == "S" || ApenasEventos?.Valor == "S";

        if (!apenasEntradasOuSaidasOuEventos)
        {
            entradas = ObterEntradas();
            entradasDeServicosDiversos = ObterEntradasDeServicos();
            eventosDeEstornosDeCreditos = ObterEventosDeEstornosDeCreditos();
            saidas = ObterSaidas();
            saidasDeServicos = ObterSaidasDeServicos();
            eventosDeEstornoDebitos = ObterEventosDeEstornoDebitos();
        }
        else
        {
            // The flags combine as a union. For example, ApenasEntradas and ApenasEventos both "S"
            // load goods entries, service entries and both event lists, while the two exit lists
            // stay empty.
            if (ApenasEntradas?.Valor == "S")
            {
                entradas = ObterEntradas();
                entradasDeServicosDiversos = ObterEntradasDeServicos();
            }

            if (ApenasSaidas?.Valor == "S")
            {
                saidas = ObterSaidas();
                saidasDeServicos = ObterSaidasDeServicos();
            }

            if (ApenasEventos?.Valor == "S")
            {
                eventosDeEstornosDeCreditos = ObterEventosDeEstornosDeCreditos();
                eventosDeEstornoDebitos = ObterEventosDeEstornoDebitos();
            }
        }

        // The summary is computed only from what was loaded. With only ApenasSaidas set, credits
        // and both reversal totals are zero, so the whole balance is debit.
        List<Apuracao> apuracao = CalcularApuracao(entradas, entradasDeServicosDiversos, eventosDeEstornosDeCreditos, saidas, saidasDeServicos, eventosDeEstornoDebitos);

        // The slots are filled in a fixed order: goods entries, service entries, credit-reversal
        // events, goods exits, service exits, debit-reversal events, then the one-row summary.
        // Reordering these lines moves lists between slots.
        Dados = entradas;
        Dados2 = entradasDeServicosDiversos;
        Dados3 = eventosDeEstornosDeCreditos;
        Dados4 = saidas;
        Dados5 = saidasDeServicos;
        Dados6 = eventosDeEstornoDebitos;
        Dados7 = apuracao;

        return ResultadoOperacao<ApuracaoIbsCbsDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Goods entry notes. Fixed conditions require ATUALIZ = 1, no cancel date, and a TPO not
    /// starting with '9'. Because this base list is never empty, the joined WHERE clause always has
    /// content.
    /// </summary>
    public List<Entradas> ObterEntradas()
    {
        // Each string is a complete SQL condition. string.Join puts a newline plus "AND " between
        // them, so adding a condition only means appending to this list.
        var filtros = new List<string>
        {
            "NF.ATUALIZ = 1",
            "NF.DTCANCEL IS NULL",
            "LEFT(NF.TPO,1) <> '9'"
        };

        // Each optional filter is appended only when FiltroDefinido is true, so an undefined
        // filter leaves the query unrestricted on that column.
        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("NF.FILIAL"));
        }

        if (FiltroDefinido(DataInicial))
        {
            filtros.Add(this.DataInicial.ToSqlWhere("NF.DTCHEG"));
        }

        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(this.DataFinal.ToSqlWhere("NF.DTCHEG"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            filtros.Add(ListaTpos.ToSqlWhere("NF.TPO"));
        }

        if (FiltroDefinido(ListaFornecedores))
        {
            filtros.Add(ListaFornecedores.ToSqlWhere("NF.CODFOR"));
        }

        // Entry and exit goods notes also accept a positive VIS amount here, although VIS is not
        // selected or mapped.
        if (ApenasNotasComDestaqueCbsIbsIs?.Valor == "S")
        {
            filtros.Add("(DT.VCBS > 0 OR DT.VIBS > 0 OR DT.VIS > 0)");
        }

        // VDIFIBS is the SQL sum of VDIFUF and VDIFMUN. The ORDER BY on filial, arrival date and
        // model decides which row is last and receives UltimaLinha.
        var sql = @"
            SELECT NF.NUMORD, NF.FILIAL, NF.DTEMIS,  NF.DTCHEG, NF.NUMNOTA, NF.SERIE,
            NF.MODELONF, TPO.CODIGO TPOCOD, TPO.NOME TPODESC, FO.RAZAOSOCIAL,
            NF.VALCONTAB, DT.VBCIBSCBS, DT.VIBS, DT.VCBS, DT.VDIFCBS,
            (DT.VDIFUF +  DT.VDIFMUN) VDIFIBS
            FROM NFENTRACAD NF
            JOIN COMPLEMENTONFENTRA CP ON CP.NUMORD = NF.NUMORD
            JOIN DADOSNOTATRIBUTOS DT ON NF.NUMORD = DT.NUMORD
            JOIN FORNECEDOR_R FO ON NF.CODFOR = FO.OID
            JOIN TPO_R TPO ON NF.TPO = TPO.HIERARQUIANUMERO
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros) + @"
            ORDER BY NF.FILIAL, NF.DTCHEG, NF.MODELONF";

        // Builds composite display fields. Tpo is "code - name", and Documento joins number and
        // series, so NUMNOTA "123" with SERIE "1" gives "123 / 1". A missing column yields "", so
        // both missing give " / ".
        var entradas = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new Entradas
        {
            Filial = GetStringValue(row, "FILIAL"),
            DataEmissao = GetDateTimeValue(row, "DTEMIS"),
            DataChegada = GetDateTimeValue(row, "DTCHEG"),
            Tpo = $"{GetStringValue(row, "TPOCOD")} - {GetStringValue(row, "TPODESC")}",
            Documento = $"{GetStringValue(row, "NUMNOTA")} / {GetStringValue(row, "SERIE")}",
            ModeloNotaFiscal = GetStringValue(row, "MODELONF"),
            Fornecedor = GetStringValue(row, "RAZAOSOCIAL"),
            ValorContabil = GetDecimalValue(row, "VALCONTAB"),
            ValorBaseCaluloIbsCbs = GetDecimalValue(row, "VBCIBSCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorDiferimentoCbs = GetDecimalValue(row, "VDIFCBS"),
            ValorDiferimentoIbs = GetDecimalValue(row, "VDIFIBS")
        }).ToList();

        // Only the final row is switched to "Sim"; every other row keeps the default "Não". An
        // empty result marks nothing.
        if (entradas.Any())
        {
            entradas.Last().UltimaLinha = "Sim";
        }

        return entradas;
    }

    /// <summary>
    /// Service entry documents (NFSe data joined to their origin document). Rows are excluded where
    /// DO.RSITUACAO equals 2348, where DS has a cancel date, or where the Tpo hierarchy number does
    /// not start with '1' or '7'.
    /// </summary>
    public List<EntradasDeServicosDiversos> ObterEntradasDeServicos()
    {
        var filtros = new List<string>
        {
            "DO.RSITUACAO <> 2348",
            "DS.DTCANCEL IS NULL",
            "SUBSTRING(TPO.HIERARQUIANUMERO,1,1) IN ('1', '7')"
        };

        // Here the filial comes from FILIALCAD joined on the document's recipient, and the
        // supplier filter matches FO.CODFOR.
        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("FL.FILIAL"));
        }

        if (FiltroDefinido(DataInicial))
        {
            filtros.Add(DataInicial.ToSqlWhere("DO.EMISSAO"));
        }

        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(DataFinal.ToSqlWhere("DO.EMISSAO"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            filtros.Add(ListaTpos.ToSqlWhere("TPO.HIERARQUIANUMERO"));
        }

        if (FiltroDefinido(ListaFornecedores))
        {
            filtros.Add(ListaFornecedores.ToSqlWhere("FO.CODFOR"));
        }

        if (ApenasNotasComDestaqueCbsIbsIs?.Valor == "S")
        {
            // Service rows test VIBSTOT instead of VIBS and have no VIS condition.
            filtros.Add("(DS.VCBS > 0 OR DS.VIBSTOT > 0)");
        }

        // VALORNAMOEDA1 and VIBSTOT are aliased to VALORCONTAB and VIBS so the mapping reads
        // familiar keys. With no ORDER BY, the database decides row order, and therefore which row
        // becomes the last.
        var sql = @"
            SELECT FL.FILIAL, DS.NUMERONF, DO.EMISSAO, TPO.CODIGO TPOCOD, TPO.NOME TPODESC,
            PS.RAZAOSOCIAL, DO.VALORNAMOEDA1 VALORCONTAB,  DS.VBCIBSCBS, DS.VCBS, DS.VIBSTOT VIBS
            FROM DADOSNOTANFSE DS
            JOIN DOCDEORIGEM_R DO ON DS.OIDDOCDEORIGEM = DO.OID
            JOIN PESSOA_R PS ON DO.RFORNECEDOR = PS.OID
            JOIN FORNECECAD FO ON PS.OID = FO.OID
            JOIN FILIALCAD FL ON FL.OID = DO.RDESTINATARIO
            JOIN TPO_R TPO ON DO.RTPO = TPO.OID
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros);


        // Documento is the plain NFSe number with no series, unlike the goods groups.
        var entradasDeServicosDiversos = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new EntradasDeServicosDiversos
        {
            Filial = GetStringValue(row, "FILIAL"),
            DataEmissao = GetDateTimeValue(row, "EMISSAO"),
            Tpo = $"{GetStringValue(row, "TPOCOD")} - {GetStringValue(row, "TPODESC")}",
            Documento = GetStringValue(row, "NUMERONF"),
            Fornecedor = GetStringValue(row, "RAZAOSOCIAL"),
            ValorContabil = GetDecimalValue(row, "VALORCONTAB"),
            ValorBaseCaluloIbsCbs = GetDecimalValue(row, "VBCIBSCBS"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS")
        }).ToList();

        // Marks the last row in whatever order the database returned.
        if (entradasDeServicosDiversos.Any())
        {
            entradasDeServicosDiversos.Last().UltimaLinha = "Sim";
        }
        return entradasDeServicosDiversos;
    }

    /// <summary>
    /// Credit-reversal events on entry notes. The SQL Server pattern '%[1-9]%' requires NPROTOCOLO
    /// to contain at least one digit from 1 to 9, so an all-zero protocol is excluded. COALESCE
    /// lets a null cancellation protocol count as 0, so events without one pass.
    /// </summary>
    public List<EventosDeEstornosDeCreditos> ObterEventosDeEstornosDeCreditos()
    {
        var filtros = new List<string>
        {
            "NPROTOCOLO LIKE '%[1-9]%'",
            "COALESCE(NPROTOCOLOCANCELAMENTO, 0) = 0"
        };

        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("NF.FILIAL"));
        }

        // Events are dated by their authorization timestamp, not by the note's dates. A note can
        // therefore fall outside the period while its event falls inside it.
        if (FiltroDefinido(DataInicial))
        {
           filtros.Add(DataInicial.ToSqlWhere("EV.DHAUTORIZACAO"));
        }


        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(DataFinal.ToSqlWhere("EV.DHAUTORIZACAO"));
        }

        if (FiltroDefinido(ListaTpos))
        {
           filtros.Add(ListaTpos.ToSqlWhere("NF.TPO"));
        }

        if (FiltroDefinido(ListaFornecedores))
        {
            filtros.Add(ListaFornecedores.ToSqlWhere("NF.CODFOR"));
        }

        if (ApenasNotasComDestaqueCbsIbsIs?.Valor == "S")
        {
            filtros.Add("(EV.VCBS > 0 OR EV.VIBS > 0)");
        }

        // TPO_R is not joined. The Tpo filter tests NF.TPO directly, and the event type comes from
        // CATEGORIA_R via IDEVENTO.
        var sql = @"
            SELECT NF.FILIAL, NF.NUMNOTA, NF.SERIE, NF.CODFOR, FO.RAZAOSOCIAL, EV.DHAUTORIZACAO,
            EV.IDEVENTO, CA.CODIGO, CA.NOME,  EV.VCBS, EV.VIBS, NF.TPO
            FROM NFENTRACAD NF
            JOIN EVENTONFE EV ON NF.NUMORD = EV.NUMORD
            JOIN FORNECEDOR_R FO ON NF.CODFOR = FO.OID
            JOIN CATEGORIA_R CA ON EV.IDEVENTO = CA.OID
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros) + @"
            ORDER BY NF.FILIAL, EV.DHAUTORIZACAO, FO.RAZAOSOCIAL";

        // TpoEvento combines category code and name as "code - name", and DocumentoRelacionado is
        // the related note's "number / series".
        var eventos = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new EventosDeEstornosDeCreditos
        {
            Filial = GetStringValue(row, "FILIAL"),
            DataHoraAutotizacao = GetDateTimeValue(row, "DHAUTORIZACAO"),
            TpoEvento = $"{GetStringValue(row, "CODIGO")} - {GetStringValue(row, "NOME")}",
            DocumentoRelacionado = $"{GetStringValue(row, "NUMNOTA")} / {GetStringValue(row, "SERIE")}",
            Fornecedor = GetStringValue(row, "RAZAOSOCIAL"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS")
        }).ToList();

        if (eventos.Any())
        {
            eventos.Last().UltimaLinha = "Sim";
        }

        return eventos;
    }

    /// <summary>
    /// Goods exit notes. It uses the same fixed conditions as goods entries but reads NFSAIDACAD,
    /// filters dates on DTEMIS, and filters clients on NF.CODCLIE.
    /// </summary>
    public List<Saidas> ObterSaidas()
    {
        var filtros = new List<string>
        {
            "NF.ATUALIZ = 1",
            "NF.DTCANCEL IS NULL",
            "LEFT(NF.TPO,1) <> '9'"
        };

        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("NF.FILIAL"));
        }

        if (FiltroDefinido(DataInicial))
        {
            filtros.Add(DataInicial.ToSqlWhere("NF.DTEMIS"));
        }

        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(DataFinal.ToSqlWhere("NF.DTEMIS"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            filtros.Add(ListaTpos.ToSqlWhere("NF.TPO"));
        }

        if (FiltroDefinido(ListaClientes))
        {
            filtros.Add(ListaClientes.ToSqlWhere("NF.CODCLIE"));
        }

        if (ApenasNotasComDestaqueCbsIbsIs.Valor == "S")
        {
            filtros.Add("(DT.VCBS > 0 OR DT.VIBS > 0 OR DT.VIS > 0)");
        }

        // PESSOA_R supplies both NOME and RAZAOSOCIAL for the client fallback below, and
        // DADOSNOTATRIBUTOS supplies the expected delivery date.
        var sql = @"
            SELECT NF.NUMORD, NF.FILIAL, NF.DTEMIS, NF.NUMNOTA, NF.SERIE, NF.MODELONF,
            NF.TPO, TPO.CODIGO TPOCOD, TPO.NOME TPODESC, NF.CODCLIE, PS.NOME, PS.RAZAOSOCIAL,
            NF.VALCONTAB, DT.VBCIBSCBS, DT.VIBS, DT.VCBS, DT.VDIFCBS,
            (DT.VDIFUF +  DT.VDIFMUN) VDIFIBS, DT.DPREVENTREGA
            FROM NFSAIDACAD NF
            JOIN COMPLEMENTONFSAIDA CP ON CP.NUMORD = NF.NUMORD
            JOIN PESSOA_R PS ON PS.OID = NF.CODCLIE
            JOIN DADOSNOTATRIBUTOS DT ON NF.NUMORD = DT.NUMORD
            JOIN TPO_R TPO ON NF.TPO = TPO.HIERARQUIANUMERO
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros) + @"
            ORDER BY NF.FILIAL, NF.DTEMIS, NF.MODELONF";

        // Cliente uses RAZAOSOCIAL unless it is null or empty after trimming. For example, "   "
        // trims to "" and NOME is shown. NumeroOrdem goes through GetIntValue, so a value outside
        // the int range throws OverflowException.
        var saidas = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new Saidas
        {
            NumeroOrdem = GetIntValue(row, "NUMORD"),
            Filial = GetStringValue(row, "FILIAL"),
            DataEmissao = GetDateTimeValue(row, "DTEMIS"),
            DataPrevisaoEntrega = GetDateTimeValue(row, "DPREVENTREGA"),
            Documento = $"{GetStringValue(row, "NUMNOTA")} / {GetStringValue(row, "SERIE")}",
            ModeloNotaFiscal = GetStringValue(row, "MODELONF"),
            Tpo = $"{GetStringValue(row, "TPOCOD")} - {GetStringValue(row, "TPODESC")}",
            Cliente = GetStringValue(row, "RAZAOSOCIAL").IsNullOrEmpty()
                ? GetStringValue(row, "NOME")
                : GetStringValue(row, "RAZAOSOCIAL"),
            ValorContabil = GetDecimalValue(row, "VALCONTAB"),
            ValorBaseCaluloIbsCbs = GetDecimalValue(row, "VBCIBSCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorDiferimentoCbs = GetDecimalValue(row, "VDIFCBS"),
            ValorDiferimentoIbs = GetDecimalValue(row, "VDIFIBS")
        }).ToList();

        // The last row by filial, emission date and model receives the "Sim" marker.
        if (saidas.Any())
        {
            saidas.Last().UltimaLinha = "Sim";
        }

        return saidas;
    }

    /// <summary>
    /// Service exits. DS.PROTOCOLO must contain a nonzero digit and the document must not be
    /// cancelled. Dates are filtered on the authorization timestamp.
    /// </summary>
    public List<SaidasServicos> ObterSaidasDeServicos()
    {
        var filtros = new List<string>
        {
            "DS.PROTOCOLO LIKE '%[1-9]%'",
            "DS.DTCANCEL IS NULL"
        };

        // Roles are reversed from service entries: the filial is joined through DO.REMITENTE and
        // the client through DO.RDESTINATARIO, and the client filter matches PS.OID.
        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("FL.FILIAL"));
        }

        if (FiltroDefinido(DataInicial))
        {
            filtros.Add(DataInicial.ToSqlWhere("DS.DHAUTORIZACAO"));
        }

        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(DataFinal.ToSqlWhere("DS.DHAUTORIZACAO"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            filtros.Add(ListaTpos.ToSqlWhere("TPO.HIERARQUIANUMERO"));
        }

        if (FiltroDefinido(ListaClientes))
        {
            filtros.Add(ListaClientes.ToSqlWhere("PS.OID"));
        }

        if (ApenasNotasComDestaqueCbsIbsIs.Valor == "S")
        {
            filtros.Add("(DS.VCBS > 0 OR DS.VIBSTOT > 0)");
        }

        // The ORDER BY on filial and authorization timestamp fixes which row is last.
        var sql = @"
            SELECT DS.OIDDOCDEORIGEM, FL.FILIAL, DS.NUMERONF, DS.DHAUTORIZACAO, TPO.CODIGO TPOCOD, TPO.NOME TPODESC, 
            PS.RAZAOSOCIAL, DO.VALORNAMOEDA1 VALORCONTAB,  DS.VBCIBSCBS, DS.VCBS, DS.VIBSTOT VIBS
            FROM DADOSNOTANFSE DS
            JOIN DOCDEORIGEM_R DO ON DS.OIDDOCDEORIGEM = DO.OID
            JOIN PESSOA_R PS ON DO.RDESTINATARIO = PS.OID
            JOIN FILIALCAD FL ON FL.OID = DO.REMITENTE
            JOIN TPO_R TPO ON DO.RTPO = TPO.OID
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros) + @"
            ORDER BY FL.FILIAL, DS.DHAUTORIZACAO";

        // Cliente takes RAZAOSOCIAL only, with no fallback to NOME, unlike goods exits and
        // debit-reversal events.
        var saidas = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new SaidasServicos
        {
            Filial = GetStringValue(row,"FILIAL"),
            DataHoraAutorizacao = GetDateTimeValue(row, "DHAUTORIZACAO"),
            Documento = GetStringValue(row, "NUMERONF"),
            Tpo = $"{GetStringValue(row,"TPOCOD")} - {GetStringValue(row, "TPODESC")}",
            Cliente = GetStringValue(row,"RAZAOSOCIAL"),
            ValorContabil = GetDecimalValue(row, "VALORCONTAB"),
            ValorBaseCaluloIbsCbs = GetDecimalValue(row, "VBCIBSCBS"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS"),
        }).ToList();

        if (saidas.Any())
        {
            saidas.Last().UltimaLinha = "Sim";
        }

        return saidas;
    }

    /// <summary>
    /// Debit-reversal events on exit notes. The protocol and cancellation conditions match the
    /// credit-reversal query, and the client filter tests NF.CODCLIE.
    /// </summary>
    public List<EventosDeEstornoDebitos> ObterEventosDeEstornoDebitos()
    {
        var filtros = new List<string>
        {
            "NPROTOCOLO LIKE '%[1-9]%'",
            "COALESCE(NPROTOCOLOCANCELAMENTO, 0) = 0"
        };

        if (FiltroDefinido(ListaFiliais))
        {
            filtros.Add(ListaFiliais.ToSqlWhere("NF.FILIAL"));
        }

        if (FiltroDefinido(DataInicial))
        {
            filtros.Add(DataInicial.ToSqlWhere("EV.DHAUTORIZACAO"));
        }

        if (FiltroDefinido(DataFinal))
        {
            filtros.Add(DataFinal.ToSqlWhere("EV.DHAUTORIZACAO"));
        }

        if (FiltroDefinido(ListaTpos))
        {
            filtros.Add(ListaTpos.ToSqlWhere("NF.TPO"));
        }

        if (FiltroDefinido(ListaClientes))
        {
            filtros.Add(ListaClientes.ToSqlWhere("NF.CODCLIE"));
        }

        if (ApenasNotasComDestaqueCbsIbsIs.Valor == "S")
        {
            filtros.Add("(EV.VCBS > 0 OR EV.VIBS > 0)");
        }

        // CA.NOME is aliased CATEGORIA_NOME because PS.NOME is also selected. Without the alias
        // both columns would share the dictionary key NOME.
        var sql = @"
            SELECT NF.NUMORD, NF.FILIAL, NF.NUMNOTA, NF.SERIE, NF.CODCLIE, PS.NOME, PS.RAZAOSOCIAL,
            EV.DHAUTORIZACAO, EV.IDEVENTO, CA.CODIGO, CA.NOME CATEGORIA_NOME,  EV.VCBS, EV.VIBS
            FROM NFSAIDACAD NF
            JOIN EVENTONFE EV ON NF.NUMORD = EV.NUMORD
            JOIN PESSOA_R PS ON NF.CODCLIE = PS.OID
            JOIN CATEGORIA_R CA ON EV.IDEVENTO = CA.OID
            WHERE " + string.Join(Environment.NewLine + "AND ", filtros) + @"
            ORDER BY NF.FILIAL, EV.DHAUTORIZACAO, PS.RAZAOSOCIAL";

        // The event type uses CATEGORIA_NOME, and the client name falls back to NOME when
        // RAZAOSOCIAL is empty, as in ObterSaidas.
        var eventos = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new EventosDeEstornoDebitos
        {
            Filial = GetStringValue(row, "FILIAL"),
            DataHoraAutorizacao = GetDateTimeValue(row, "DHAUTORIZACAO"),
            TpoEvento = $"{GetStringValue(row, "CODIGO")} - {GetStringValue(row, "CATEGORIA_NOME")}",
            DocumentoRelacionado = $"{GetStringValue(row, "NUMNOTA")} / {GetStringValue(row, "SERIE")}",
            Cliente = GetStringValue(row, "RAZAOSOCIAL").IsNullOrEmpty()
                ? GetStringValue(row, "NOME")
                : GetStringValue(row, "RAZAOSOCIAL"),
            ValorCbs = GetDecimalValue(row, "VCBS"),
            ValorIbs = GetDecimalValue(row, "VIBS")
        }).ToList();

        if (eventos.Any())
        {
            eventos.Last().UltimaLinha = "Sim";
        }

        return eventos;
    }

    /// <summary>
    /// Nets each tax separately: balance = (debits + credit reversals) − (credits + debit
    /// reversals). For example, exits 100 + service exits 20 = 120 debits, 5 credit reversals,
    /// entries 80 + 10 = 90 credits and 15 debit reversals give 125 − 105 = 20 owed. Any null list
    /// counts as 0.
    /// </summary>
    public List<Apuracao> CalcularApuracao(List<Entradas>? entradas, List<EntradasDeServicosDiversos>? entradasDeServicosDiversos, List<EventosDeEstornosDeCreditos>? eventosDeEstornosDeCreditos, List<Saidas>? saidas, List<SaidasServicos>? saidasDeServicos, List<EventosDeEstornoDebitos>? eventosDeEstornoDebitos)
    {
        var apuracao = new Apuracao();

        // Debits come from both exit groups and credits from both entry groups. `?.Sum` with `??
        // 0m` turns a null list into zero.
        var totalDebitosCbs = (saidas?.Sum(s => s.ValorCbs) ?? 0m) + (saidasDeServicos?.Sum(s => s.ValorCbs) ?? 0m);
        var totalDebitosIbs = (saidas?.Sum(s => s.ValorIbs) ?? 0m) + (saidasDeServicos?.Sum(s => s.ValorIbs) ?? 0m);
        var estornoCreditoCbs = eventosDeEstornosDeCreditos?.Sum(e => e.ValorCbs) ?? 0m;
        var estornoCreditoIbs = eventosDeEstornosDeCreditos?.Sum(e => e.ValorIbs) ?? 0m;
        var totalCreditosCbs = (entradas?.Sum(e => e.ValorCbs) ?? 0m) + (entradasDeServicosDiversos?.Sum(e => e.ValorCbs) ?? 0m);
        var totalCreditosIbs = (entradas?.Sum(e => e.ValorIbs) ?? 0m) + (entradasDeServicosDiversos?.Sum(e => e.ValorIbs) ?? 0m);
        var estornoDebitoCbs = eventosDeEstornoDebitos?.Sum(e => e.ValorCbs) ?? 0m;
        var estornoDebitoIbs = eventosDeEstornoDebitos?.Sum(e => e.ValorIbs) ?? 0m;

        // Credit reversals add to the amount owed and debit reversals reduce it.
        var saldoCbs = (totalDebitosCbs + estornoCreditoCbs) - (totalCreditosCbs + estornoDebitoCbs);
        var saldoIbs = (totalDebitosIbs + estornoCreditoIbs) - (totalCreditosIbs + estornoDebitoIbs);

        apuracao.TotalDebitosCbs = totalDebitosCbs;
        apuracao.TotalDebitosIbs = totalDebitosIbs;
        apuracao.EstornoCreditoCbs = estornoCreditoCbs;
        apuracao.EstornoCreditoIbs = estornoCreditoIbs;
        apuracao.TotalCreditosCbs = totalCreditosCbs;
        apuracao.TotalCreditosIbs = totalCreditosIbs;
        apuracao.EstornoDebitoCbs = estornoDebitoCbs;
        apuracao.EstornoDebitoIbs = estornoDebitoIbs;

        // A positive balance is recorded as debit. Zero or negative goes to the else branch, so
        // with credits 140 instead of 90, 125 − 155 = −30 gives SaldoCreditoCbs 30. At most one of
        // the pair is ever nonzero.
        if (saldoCbs > 0)
        {
            apuracao.SaldoDebitoCbs = saldoCbs;
            apuracao.SaldoCreditoCbs = 0;
        }
        else
        {
            apuracao.SaldoDebitoCbs = 0;
            apuracao.SaldoCreditoCbs = Math.Abs(saldoCbs);
        }

        // Same split for IBS. An exact zero sets both fields to 0.
        if (saldoIbs > 0)
        {
            apuracao.SaldoDebitoIbs = saldoIbs;
            apuracao.SaldoCreditoIbs = 0;
        }
        else
        {
            apuracao.SaldoDebitoIbs = 0;
            apuracao.SaldoCreditoIbs = Math.Abs(saldoIbs);
        }

        // Wrapped in a one-element list so the summary can occupy a Dados slot like the detail
        // groups.
        return new List<Apuracao> { apuracao };
    }

    /// <summary>
    /// A missing key or null value gives "". Any other value is converted with ToString and
    /// trimmed, so padded text columns come back without surrounding spaces.
    /// </summary>
    static string GetStringValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
        {
            return "";
        }

        return row[key].ToString().Trim();
    }

    /// <summary>
    /// A missing key or null value gives 0, so absent amounts add nothing to the sums. A value
    /// Convert.ToDecimal cannot handle throws.
    /// </summary>
    decimal GetDecimalValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
        {
            return 0;
        }

        return Convert.ToDecimal(row[key]);
    }

    /// <summary>
    /// A missing key or null value gives 0. A decimal input is rounded to the nearest integer with
    /// ties to even, so 2.5 becomes 2.
    /// </summary>
    int GetIntValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
        {
            return 0;
        }

        return Convert.ToInt32(row[key]);
    }

    /// <summary>
    /// Unlike the numeric helpers, this returns null for a missing key or null value, so a missing
    /// date stays blank instead of becoming a default date.
    /// </summary>
    DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
        {
            return null;
        }

        return Convert.ToDateTime(row[key]);
    }

    /// <summary>
    /// Row of the goods-entries group. UltimaLinha defaults to "Não" and is set to "Sim" only on
    /// the final row.
    /// </summary>
    public class Entradas
    {
        public string Filial { get; set; }
        public DateTime? DataEmissao { get; set; }
        public DateTime? DataChegada { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public string ModeloNotaFiscal { get; set; }
        public string Tpo { get; set; }
        public string Documento { get; set; }
        public int CodigoFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public decimal ValorContabil { get; set; }
        public decimal ValorBaseCaluloIbsCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorDiferimentoCbs { get; set; }
        public decimal ValorDiferimentoIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }


    /// <summary>
    /// Row of the service-entries group. Documento holds only the NFSe number.
    /// </summary>
    public class EntradasDeServicosDiversos
    {
        public string Filial { get; set; }
        public DateTime? DataEmissao { get; set; }
        public string Documento { get; set; }
        public string Tpo { get; set; }
        public string Fornecedor { get; set; }
        public decimal ValorContabil { get; set; }
        public decimal ValorBaseCaluloIbsCbs { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }

    /// <summary>
    /// Row of the credit-reversal events group, dated by authorization timestamp.
    /// </summary>
    public class EventosDeEstornosDeCreditos
    {
        public string Filial { get; set; }
        public string TpoEvento { get; set; }
        public string DocumentoRelacionado { get; set; }
        public string Fornecedor { get; set; }
        public DateTime? DataHoraAutotizacao { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }

    /// <summary>
    /// Row of the goods-exits group. Cliente already contains the RAZAOSOCIAL-or-NOME choice.
    /// </summary>
    public class Saidas
    {
        public int NumeroOrdem { get; set; }
        public string Filial { get; set; }
        public DateTime? DataEmissao { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public string Documento { get; set; }
        public string ModeloNotaFiscal { get; set; }
        public string Tpo { get; set; }
        public string TpoCodigo { get; set; }
        public string TpoDescricao { get; set; }
        public int CodigoCliente { get; set; }
        public string Cliente { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public decimal ValorContabil { get; set; }
        public decimal ValorBaseCaluloIbsCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorDiferimentoCbs { get; set; }
        public decimal ValorDiferimentoIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }

    /// <summary>
    /// Row of the service-exits group, dated by authorization timestamp.
    /// </summary>
    public class SaidasServicos
    {
        public int OidDocumentoDeOrigemNfse { get; set; }
        public string Filial { get; set; }
        public string NumeroNfse { get; set; }
        public DateTime? DataHoraAutorizacao { get; set; }
        public string Documento { get; set; }
        public string Tpo { get; set; }
        public string TpoCodigo { get; set; }
        public string TpoDescricao { get; set; }
        public string Cliente { get; set; }
        public decimal ValorContabil { get; set; }
        public decimal ValorBaseCaluloIbsCbs { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }

    /// <summary>
    /// Row of the debit-reversal events group.
    /// </summary>
    public class EventosDeEstornoDebitos
    {
        public string Filial { get; set; }
        public DateTime? DataHoraAutorizacao { get; set; }
        public string TpoEvento { get; set; }
        public string DocumentoRelacionado { get; set; }
        public string Cliente { get; set; }
        public decimal ValorCbs { get; set; }
        public decimal ValorIbs { get; set; }
        public string UltimaLinha { get; set; } = "Não";
    }

    /// <summary>
    /// Single summary row. The Total and Estorno fields hold the raw sums. For each tax, either
    /// SaldoDebito or SaldoCredito carries the absolute balance and the other is 0.
    /// </summary>
    public class Apuracao
    {
        public decimal TotalDebitosCbs { get; set; }
        public decimal TotalDebitosIbs { get; set; }
        public decimal EstornoCreditoCbs { get; set; }
        public decimal EstornoCreditoIbs { get; set; }
        public decimal TotalCreditosCbs { get; set; }
        public decimal TotalCreditosIbs { get; set; }
        public decimal EstornoDebitoCbs { get; set; }
        public decimal EstornoDebitoIbs { get; set; }
        public decimal SaldoDebitoCbs { get; set; }
        public decimal SaldoDebitoIbs { get; set; }
        public decimal SaldoCreditoCbs { get; set; }
        public decimal SaldoCreditoIbs { get; set; }
    }
}
