/*
 * Builds the data for report R0019, a summary list of outbound invoices. Raw filters from
 * FiltrosRelatorioR0019 are checked in _ExecutarValidacoes, wrapped in filter objects by
 * _InicializaFiltros, and turned into display strings by _InicializaParametros, which reads those
 * wrapped filters without null checks and so needs them set first. _Carregar joins a fixed query
 * with a WHERE clause built from TipoRelatorio and the filled filters, maps each row into
 * ObjetoRelNotaSaidaEmitidaResumido, and then AjustarCFOP appends item-level CFO codes to each
 * row's header code. The finished list is stored in Dados.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Faturamento;

/// <summary>
/// Links this dataset to the report code R0019 through the attribute.
/// </summary>
[Relatorio("R0019")]
public class NotasFiscaisEmitidasResumidoDataSet : Dataset<NotasFiscaisEmitidasResumidoDataSet>
{
    /// <summary>
    /// Inner joins drop any invoice with no matching ITEM, FILIALCAD or TPO_R row; COMPLNFFAT is
    /// left-joined, so RAZSOC may be null.
    /// </summary>
    private const string ConsultaBase = @"SELECT NF.NUMORD, NF.FILIAL, NF.DTEMIS, NF.NUMNOTA, NF.SERIE, NF.VALNFCHE,
                                                     NF.VALCONTAB, NF.CFO, NF.NUMPED, NF.CODVEND, NF.CODTRAN, NF.TPO,
                                                     TPO.NOME AS NOMETPO, IT.NOME AS NOMECLI, CF.RAZSOC, NF.CODCLIE
                                              FROM NFSAIDACAD NF
                                                JOIN ITEM IT ON NF.CODCLIE = IT.OID
                                                JOIN FILIALCAD FI ON NF.FILIAL = FI.FILIAL
                                                JOIN TPO_R TPO ON TPO.HIERARQUIANUMERO = NF.TPO
                                                LEFT JOIN COMPLNFFAT CF ON NF.NUMORD = CF.NUMORD ";
    private const string ClausulaOrdenacao = " ORDER BY DTEMIS,NUMNOTA,SERIE ";

    /// <summary>
    /// TipoRelatorio defaults to Emitidas, which selects the issued-invoice conditions in
    /// ClausulaWhere.
    /// </summary>
    public NotasFiscaisEmitidasResumidoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0019 filtros, ParametrosImutaveis parametrosImutaveis, TipoDeRelatorio tipoRelatorio = TipoDeRelatorio.Emitidas)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        TipoRelatorio = tipoRelatorio;
        CodigoMenuAcesso = "9";
    }

    /// <summary>
    /// These filter properties stay null until _InicializaFiltros runs; ClausulaWhere guards
    /// against that with null-conditional checks, but _InicializaParametros does not.
    /// </summary>
    public FiltroIgual<string> CodigoFilial { get; set; }
    public FiltroMaiorOuIgual<DateTime?> DataEmissaoInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataEmissaoFinal { get; set; }
    public FiltroIn<int[]> ListaDeDestinatarios { get; set; }
    public Filtro<string> Vendedor { get; set; }
    public Filtro<string> Transportadora { get; set; }
    public FiltroIn<int[]> Tpo { get; set; }
    public Filtro<int> LocalPortador { get; set; }
    public FiltroMaiorOuIgual<DateTime?> DataConfirmacaoDeCargaInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataConfirmacaoDeCargaFinal { get; set; }
    /// <summary>
    /// Selects which fixed block of base conditions ClausulaWhere starts from.
    /// </summary>
    public TipoDeRelatorio TipoRelatorio { get; set; }

    /// <summary>
    /// Properties marked Parametro hold display text for the report header, not query values.
    /// </summary>
    [Parametro]
    public string ParamSelecionouFilial { get; set; }

    [Parametro]
    public string ParamDataInicial { get; set; }

    [Parametro]
    public string ParamDataFinal { get; set; }

    [Parametro]
    public string ParamSelecionouDestinatario { get; set; }

    [Parametro]
    public string ParamSelecionouVendedor { get; set; }

    [Parametro]
    public string ParamSelecionouTransportadora { get; set; }

    [Parametro]
    public string ParamSelecionouTpo { get; set; }

    [Parametro]
    public string ParamSelecionouPortador { get; set; }

    [Parametro]
    public string ParamSelecionouConfirmacaoInicial { get; set; }

    [Parametro]
    public string ParamSelecionouConfirmacaoFinal { get; set; }

    [Parametro]
    public string ParametroPeriodoDataEmissao { get; set; }

    [Parametro]
    public string ParametroPeriodoDataConfirmacao { get; set; }

    [Parametro]
    public string ParametroListaDeDestinatarios { get; set; }

    [Parametro]
    public string ParametroListaDeTpos { get; set; }

    /// <summary>
    /// Passes when any of the four date filters has a value, or when the client list is non-empty
    /// and its first code is above 7. For example, a list holding only code 5 and no dates fails,
    /// while a list starting with 8 passes without any date.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;

        var filtros = (FiltrosRelatorioR0019)Filtros;

        var validacoes = new PipelineValidacoes<FiltrosRelatorioR0019>(filtros)
            .Adicionar(p => p != null, "Filtros de entrada inválidos.")
            .Adicionar(p => p.DataEmissaoInicial.HasValue ||
                            p.DataEmissaoFinal.HasValue ||
                            p.DataConfirmacaoDeCargaInicial.HasValue ||
                            p.DataConfirmacaoDeCargaFinal.HasValue ||
                            (p.ListaDeDestinatarios != null && p.ListaDeDestinatarios.Count() > 0 && p.ListaDeDestinatarios[0] > 7),
                "Informe pelo menos uma data de filtro ou um cliente.")
            .Executar();

        // On failure the pipeline's message fills the %mensagem placeholder of error E000A, and
        // false is returned with that error.
        if (!validacoes.DadosValidos)
            erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = validacoes.Mensagem }) };

        return validacoes.DadosValidos;
    }

    /// <summary>
    /// Copies each raw filter value into its typed wrapper; the list filters also receive
    /// dbContext.
    /// </summary>
    protected override void _InicializaFiltros()
    {
        var filtros = (FiltrosRelatorioR0019)Filtros;

        CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
        DataEmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataEmissaoInicial);
        DataEmissaoFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataEmissaoFinal);
        ListaDeDestinatarios = new FiltroIn<int[]>(filtros.ListaDeDestinatarios, dbContext);
        Vendedor = new Filtro<string>(filtros.CondicaoVendedor, filtros.Vendedor);
        Transportadora = new Filtro<string>(filtros.CondicaoTransportadora, filtros.Transportadora);
        Tpo = new FiltroIn<int[]>(filtros.Tpo, dbContext);
        LocalPortador = new Filtro<int>(filtros.CondicaoLocalPortador, filtros.LocalPortador);
        DataConfirmacaoDeCargaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataConfirmacaoDeCargaInicial);
        DataConfirmacaoDeCargaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataConfirmacaoDeCargaFinal);
    }

    /// <summary>
    /// Builds the header text for every filter; "Não" or "Todas" stands for a filter left empty.
    /// </summary>
    protected override void _InicializaParametros()
    {
        ParamSelecionouFilial = CodigoFilial.FiltroPreenchido()
            ? CodigoFilial.Valor
            : "Todas";

        // Each date range has four cases: both ends in dd/MM/yyyy joined by "até", or a missing
        // end shown as __/__/____.
        if (FiltroDefinido(DataEmissaoInicial) && FiltroDefinido(DataEmissaoFinal))
        {
            ParametroPeriodoDataEmissao = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataEmissaoInicial))
        {
            ParametroPeriodoDataEmissao = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataEmissaoFinal))
        {
            ParametroPeriodoDataEmissao = $"__/__/____ até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParametroPeriodoDataEmissao = $"__/__/____ até __/__/____";
        }

        // "Sim" only when the list filter is filled and holds at least one code.
        ParamSelecionouDestinatario = ListaDeDestinatarios.FiltroPreenchido() && ListaDeDestinatarios.Valor.Any() ? "Sim" : "Não";

        ParamSelecionouVendedor = Vendedor.FiltroPreenchido()
            ? Vendedor.Valor
            : "Não";

        ParamSelecionouTransportadora = Transportadora.FiltroPreenchido()
            ? Transportadora.Valor
            : "Não";

        ParamSelecionouTpo = Tpo.FiltroPreenchido() && Tpo.Valor.Any() ? "Sim" : "Não";

        // A portador value of 0 counts as not chosen and shows "Não".
        ParamSelecionouPortador = LocalPortador.FiltroPreenchido() && LocalPortador.Valor != 0 ? LocalPortador.Valor.ToString() : "Não";

        if (FiltroDefinido(DataConfirmacaoDeCargaInicial) && FiltroDefinido(DataConfirmacaoDeCargaFinal))
        {
            ParametroPeriodoDataConfirmacao = $"{DataConfirmacaoDeCargaInicial.Valor:dd/MM/yyyy} até {DataConfirmacaoDeCargaFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataConfirmacaoDeCargaInicial))
        {
            ParametroPeriodoDataConfirmacao = $"{DataConfirmacaoDeCargaInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataConfirmacaoDeCargaFinal))
        {
            ParametroPeriodoDataConfirmacao = $"__/__/____ até {DataConfirmacaoDeCargaFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParametroPeriodoDataConfirmacao = $"__/__/____ até __/__/____";
        }

        // Depends on the "Sim"/"Não" strings set above, so these two lines must stay after them;
        // only a chosen list triggers the name lookups.
        ParametroListaDeDestinatarios = ParamSelecionouDestinatario == "Não" ? "Não" : MontarListaFiltro.NomesClientes(dbContext, ListaDeDestinatarios);
        ParametroListaDeTpos = ParamSelecionouTpo == "Não" ? "Não" : MontarListaFiltro.NomesTpOs(dbContext, Tpo);
    }

    /// <summary>
    /// Runs one query for the headers and a second one inside AjustarCFOP for the extra CFO codes.
    /// </summary>
    public override ResultadoOperacao<NotasFiscaisEmitidasResumidoDataSet> _Carregar()
    {
        string sql = $"{ConsultaBase} {ClausulaWhere()} {ClausulaOrdenacao}";

        // Each row is a dictionary of string values keyed by column name, so numeric and date
        // fields are converted here.
        var registros = ExecutarSQL.Dict(sql, dbContext);
        var listaObjetoFinal = new List<ObjetoRelNotaSaidaEmitidaResumido>();

        foreach (var registro in registros)
        {
            var objetoRelNotaSaidaEmitidaResumido = new ObjetoRelNotaSaidaEmitidaResumido();
            objetoRelNotaSaidaEmitidaResumido.NumeroOrdem = Convert.ToInt32(registro["NUMORD"]);
            objetoRelNotaSaidaEmitidaResumido.Filial = string.IsNullOrEmpty(registro["FILIAL"])
                ? ""
                : registro["FILIAL"]?.ToString();
            // A null or empty emission date becomes null instead of throwing in
            // Convert.ToDateTime.
            objetoRelNotaSaidaEmitidaResumido.DataEmissao = !string.IsNullOrEmpty(registro["DTEMIS"]?.ToString())
                ? Convert.ToDateTime(registro["DTEMIS"])
                : null;
            objetoRelNotaSaidaEmitidaResumido.NumeroNota = registro["NUMNOTA"]?.ToString()?.Trim();
            objetoRelNotaSaidaEmitidaResumido.Serie = registro["SERIE"]?.ToString()?.Trim();
            objetoRelNotaSaidaEmitidaResumido.ValorNotaFiscalCheque = Convert.ToDecimal(registro["VALNFCHE"]);
            objetoRelNotaSaidaEmitidaResumido.ValorContabil = Convert.ToDecimal(registro["VALCONTAB"]);
            objetoRelNotaSaidaEmitidaResumido.Cfo = registro["CFO"]?.ToString()?.Trim();
            // NUMPED can be empty, so it maps to 0 instead of failing the conversion.
            objetoRelNotaSaidaEmitidaResumido.NumeroPedido = string.IsNullOrEmpty(registro["NUMPED"]?.ToString()) ? 0 : Convert.ToInt32(registro["NUMPED"]);
            objetoRelNotaSaidaEmitidaResumido.CodigoVendedor = registro["CODVEND"]?.ToString()?.Trim();
            objetoRelNotaSaidaEmitidaResumido.CodigoTransportadora = registro["CODTRAN"]?.ToString()?.Trim();
            objetoRelNotaSaidaEmitidaResumido.NumeroTpo = registro["TPO"]?.ToString()?.Trim();
            objetoRelNotaSaidaEmitidaResumido.NomeTpo = registro["NOMETPO"]?.Trim();
            objetoRelNotaSaidaEmitidaResumido.CodigoCliente = Convert.ToInt32(registro["CODCLIE"]);
            // For client codes up to 7 the name comes from RAZSOC in COMPLNFFAT, otherwise from
            // the ITEM name; a missing value becomes an empty string.
            objetoRelNotaSaidaEmitidaResumido.NomeCliente = objetoRelNotaSaidaEmitidaResumido.CodigoCliente <= 7 ? registro["RAZSOC"]?.ToString()?.Trim() ?? "" : registro["NOMECLI"]?.ToString()?.Trim() ?? "";
            listaObjetoFinal.Add(objetoRelNotaSaidaEmitidaResumido);
        }

        // Runs after every row is mapped, because it edits the Cfo of rows already in the list.
        AjustarCFOP(listaObjetoFinal, dbContext);

        Dados = listaObjetoFinal;

        return ResultadoOperacao<NotasFiscaisEmitidasResumidoDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Starts from the base conditions for TipoRelatorio and adds one fragment per filled filter,
    /// all joined with AND.
    /// </summary>
    private string ClausulaWhere()
    {
        string clausulaBase = string.Empty;

        switch (TipoRelatorio)
        {
            case TipoDeRelatorio.Emitidas:
                // Emitidas and AEmitir differ only in FLAGEMIT (1 against 0); both require FAT =
                // 1, ATUALIZ = 1 and no cancel date.
                clausulaBase = @" NF.FAT = 1
                               AND NF.FLAGEMIT = 1
                               AND NF.DTCANCEL IS NULL
                               AND NF.ATUALIZ = 1 ";
                break;
            case TipoDeRelatorio.AEmitir:
                clausulaBase = @" NF.FAT = 1
                               AND NF.FLAGEMIT = 0
                               AND NF.DTCANCEL IS NULL
                               AND NF.ATUALIZ = 1 ";
                break;
            case TipoDeRelatorio.NaoConfirmadas:
                // NaoConfirmadas drops only rows whose series is NFC or SAT while their model is
                // 65 or 59, requires ATUALIZ = 0, and excludes invoices that have a
                // COMPLEMENTONFSAIDA row with a positive NUMEROPROTOCOLOINUTILIZACAO.
                clausulaBase = @" NOT (NF.SERIE IN ('NFC','SAT') AND NF.MODELONF IN ('65','59'))
                               AND NF.FLAGEMIT = 0
                               AND NF.DTCANCEL IS NULL
                               AND NF.ATUALIZ = 0
                               AND NOT EXISTS(SELECT 1
                                              FROM COMPLEMENTONFSAIDA CN
                                              WHERE CN.NUMORD = NF.NUMORD
                                              AND CN.NUMEROPROTOCOLOINUTILIZACAO > 0) ";
                break;
        }

        var clausulaWhere = new List<string> { clausulaBase };

        // The ?. and ?? false let this run even when the filter objects were never created.
        if (CodigoFilial?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(CodigoFilial.ToSqlWhere("NF.FILIAL"));

        if (DataEmissaoInicial?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(DataEmissaoInicial.ToSqlWhere("NF.DTEMIS"));

        // Start and end dates each add their own condition on NF.DTEMIS, so together they form an
        // inclusive range.
        if (DataEmissaoFinal?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(DataEmissaoFinal.ToSqlWhere("NF.DTEMIS"));

        if (ListaDeDestinatarios?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(ListaDeDestinatarios.ToSqlWhere("NF.CODCLIE"));

        if (Vendedor?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(Vendedor.ToSqlWhere("NF.CODVEND"));

        if (Transportadora?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(Transportadora.ToSqlWhere("NF.CODTRAN"));

        // Tpo codes are matched against TPO.OID, while the displayed TPO value is NF.TPO, joined
        // through HIERARQUIANUMERO.
        if (Tpo?.FiltroPreenchido() ?? false)
            clausulaWhere.Add(Tpo.ToSqlWhere("TPO.OID"));

        // The portador condition is added only for values above 7, while the header shows any
        // non-zero value.
        if ((LocalPortador?.FiltroPreenchido() ?? false) && LocalPortador.Valor > 7)
            clausulaWhere.Add(LocalPortador.ToSqlWhere("NF.LOCALPORTA"));

        if ((DataConfirmacaoDeCargaInicial?.FiltroPreenchido() ?? false) || (DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false))
        {
            // Takes one HISTENTCAD entry of TIPOHIST 3 for the invoice and converts it to text in
            // style 103 and back, which drops the time part.
            string campoData = "(SELECT TOP 1 CONVERT(DATETIME,CONVERT(CHAR(10),DTHIST,103),103) DTHIST FROM HISTENTCAD WHERE NUMORD = NF.NUMORD AND TIPOHIST = 3)";
            // ISNULL substitutes a fixed fallback date, so invoices with no such history entry
            // still compare against a real date instead of NULL.
            campoData = "ISNULL(" + campoData + ",CONVERT(DATETIME,'01/01/2000',103))";
            if (DataConfirmacaoDeCargaInicial?.FiltroPreenchido() ?? false)
            {
                // With both ends filled, a single BETWEEN clause is built from the two raw SQL
                // values.
                if (DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false)
                    clausulaWhere.Add(campoData + @" BETWEEN " + DataConfirmacaoDeCargaInicial.ToStringSqlValor() + @" AND " + DataConfirmacaoDeCargaFinal.ToStringSqlValor());
                else
                    clausulaWhere.Add(DataConfirmacaoDeCargaInicial.ToSqlWhere(campoData));
            }
            else if (DataConfirmacaoDeCargaFinal?.FiltroPreenchido() ?? false)
                clausulaWhere.Add(DataConfirmacaoDeCargaFinal.ToSqlWhere(campoData));
        }

        // The result always starts with WHERE, and the base block is always the first part.
        return @"WHERE " + string.Join(" AND ", clausulaWhere);
    }

    /// <summary>
    /// Looks up item CFO codes that differ from each invoice's header CFO and are not empty, then
    /// appends them to that row's Cfo separated by commas. For example, a header "X" with items "Y"
    /// and "Z" becomes "X, Y, Z".
    /// </summary>
    private void AjustarCFOP(List<ObjetoRelNotaSaidaEmitidaResumido> listaObjetoFinal, EnterpriseDBContext dbContext)
    {
        // An empty list skips the query, so no IN clause is built without values.
        if (listaObjetoFinal.Count > 0)
        {
            var filtroNUMORD = new FiltroIn<int[]>(listaObjetoFinal.Select(x => x.NumeroOrdem).ToArray(), dbContext);

            string consultaSql = $@"SELECT DISTINCT I.NUMORD, I.CFO 
                        FROM ITNFSAICAD I 
                         JOIN NFSAIDACAD NF ON NF.NUMORD = I.NUMORD
                        WHERE {filtroNUMORD.ToSqlWhere("I.NUMORD")}
                        AND I.CFO != NF.CFO AND I.CFO != ''
                        ORDER BY I.NUMORD";

            var registros = ExecutarSQL.Dict(consultaSql, dbContext);
            int numordAnterior = 0;
            ObjetoRelNotaSaidaEmitidaResumido? objetoRel = null;

            foreach (var registro in registros)
            {
                int numord = Convert.ToInt32(registro["NUMORD"]);
                // Rows arrive ordered by NUMORD, so the list is searched only when the number
                // changes.
                if (numordAnterior != numord)
                {
                    // If the same NumeroOrdem appears more than once in the list, only the first
                    // match gets the extra codes.
                    objetoRel = listaObjetoFinal.Where(x => x.NumeroOrdem == numord).FirstOrDefault();
                    numordAnterior = numord;
                }

                if (objetoRel != null)
                    objetoRel.Cfo += (string.IsNullOrWhiteSpace(objetoRel.Cfo) ? "" : ", ") + registro["CFO"];
            }
        }
    }

    /// <summary>
    /// One output row of the report, filled in _Carregar and edited by AjustarCFOP.
    /// </summary>
    public sealed class ObjetoRelNotaSaidaEmitidaResumido
    {
        public int NumeroOrdem { get; set; }
        public string? NumeroNota { get; set; }
        public string? Serie { get; set; }
        public string? Filial { get; set; }
        public DateTime? DataEmissao { get; set; }
        public decimal ValorContabil { get; set; }
        public int NumeroPedido { get; set; }
        /// <summary>
        /// Internal because it only chooses which name column fills NomeCliente.
        /// </summary>
        internal int CodigoCliente { get; set; }
        public string? NomeCliente { get; set; }
        public string? NumeroTpo { get; set; }
        public string? NomeTpo { get; set; }
        public decimal ValorNotaFiscalCheque { get; set; }
        public string? Cfo { get; set; }
        public string? CodigoVendedor { get; set; }
        public string? CodigoTransportadora { get; set; }
    }
}
