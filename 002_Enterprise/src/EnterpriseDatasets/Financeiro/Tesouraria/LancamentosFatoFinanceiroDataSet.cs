/*
 * Builds a treasury report of financial-fact entries from a filter object, along with an opening
 * and closing balance for the period. _ExecutarValidacoes checks the raw filters and also records
 * whether the company limits users to authorized cash accounts. _InicializaFiltros converts the
 * raw filters into typed filter objects, and _InicializaParametros turns those into display
 * strings. _Carregar then runs the SQL assembled by MontarSelectRelatorio, MontarClausulaWhere and
 * MontarClausulaOrderBy, and adds a balance from ApurarSaldo. The members share state through
 * properties, so validation must run before loading, or the account-authorization restriction
 * stays off.
 */
using Enterprise.Datasets.Lib;
using Enterprise.Utils;
using Enterprise.DB;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Validacoes;
using GalraRo.Core;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.CaixaBancaria;
using static Enterprise.Validacoes.Validadores;

namespace Enterprise.Datasets.Tesouraria
{
    [Relatorio("R0049")]
    public class LancamentosFatoFinanceiroDataSet : Dataset<LancamentosFatoFinanceiroDataSet>
    {
        /// <summary>
        /// Stores the context, raw filters and immutable parameters through the base class, and
        /// fixes the access menu code and JSON serialization for this report.
        /// </summary>
        public LancamentosFatoFinanceiroDataSet(EnterpriseDBContext dbContext, FiltrosLancamentosFatoFinanceiro filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            this.CodigoMenuAcesso = "34";
            this.SerializarFormato = FormatoSerializacao.Json;
        }

        public LancamentosFatoFinanceiroDataSet()
        {
        }

        public enum OpcoesConciliacao
        {
            [Description("Todos")]
            Todos = 7,

            [Description("Não Conciliados")]
            NaoConciliados = 1,

            [Description("Conciliados")]
            Conciliados = 2
        }

        /// <summary>
        /// Chooses the date column filtered by Periodo (FF.DATA, FF.DISPONIBILIDADE or
        /// FF.DATACONCILIADO) and the matching flag passed to the opening-balance calculation.
        /// </summary>
        public enum OpcoesPeriodo
        {
            [Description("Lançamento")]
            Lancamento = 1,

            [Description("Disponibilidade")]
            Disponibilidade = 2,

            [Description("Conciliação")]
            Conciliacao = 3
        }

        /// <summary>
        /// Each value maps to a sort column in MontarClausulaOrderBy; validation accepts 0 or a
        /// defined value, and 0 becomes ContaCaixa during filter setup.
        /// </summary>
        public enum OrdenacaoRelatorioLancamentoTesouraria
        {
            [Description("Conta/Caixa")]
            ContaCaixa = 1,

            [Description("Data Lançamento")]
            Lancamento = 2,

            [Description("Conta/Caixa + Lançamento")]
            ContaCaixaMaisLancamento = 3,

            [Description("Disponibilidade")]
            Disponibilidade = 4,

            [Description("Conciliação")]
            Conciliacao = 5
        }

        #region 1-Propriedades

        /// <summary>
        /// Each typed filter below is paired with a Parametro string that _InicializaParametros
        /// fills with a readable form of the same filter.
        /// </summary>
        public FiltroIn<int[]> ListaFiliais { get; set; }
        [Parametro]
        public string ParametroListaFiliais { get; set; }
        public FiltroIn<int[]> ListaContasCorrentesCaixas { get; set; }
        [Parametro]
        public string ParametroListaContasCorrentesCaixas { get; set; }
        public FiltroIn<int[]> ListaTpOs { get; set; }
        [Parametro]
        public string ParametroListaTpOs { get; set; }
        public FiltroPeriodo Periodo { get; set; }
        [Parametro]
        public string ParametroPeriodo { get; set; }
        public OpcoesPeriodo OpcaoPeriodo { get; set; }
        [Parametro]
        public string ParametroOpcaoPeriodo { get; set; }
        public OpcoesConciliacao Conciliacao { get; set; }
        [Parametro]
        public string ParametroConciliacao { get; set; }
        public Filtro<int> Situacao { get; set; }
        [Parametro]
        public string ParametroSituacao { get; set; }
        public FiltroIn<int[]> ListaTiposDeDocumento { get; set; }
        [Parametro]
        public string ParametroListaTiposDeDocumento { get; set; }
        /// <summary>
        /// Both flags are "S"/other strings in the raw filters and become true only for "S".
        /// </summary>
        public bool FiltrarPeloTpODosDocumentosDaBaixa { get; set; }
        [Parametro]
        public string ParametroFiltrarPeloTpODosDocumentosDaBaixa { get; set; }
        public bool SomenteLancamentosManuais { get; set; }
        [Parametro]
        public string ParametroSomenteLancamentosManuais { get; set; }
        /// <summary>
        /// The two bounds are applied to FF.CODIGO and are shown together in ParametroDocumentos as
        /// "initial a final".
        /// </summary>
        public FiltroMaiorOuIgual<string> DocumentoInicial { get; set; }
        public FiltroMenorOuIgual<string> DocumentoFinal { get; set; }
        [Parametro]
        public string ParametroDocumentos { get; set; }
        public FiltroIn<int[]> ListaFontesReceita { get; set; }
        [Parametro]
        public string ParametroListaFontesReceita { get; set; }
        public int OrdemRelatorio { get; set; }
        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }
        private string FormatoDeSaida { get; set; }
        [Parametro]
        public string ParametroMostrarFonteReceita { get; set; }
        /// <summary>
        /// Filled only in _Carregar, formatted with two decimals, unlike the other parameters,
        /// which _InicializaParametros fills.
        /// </summary>
        [Parametro]
        public string ParametroSaldoInicial { get; set; }
        [Parametro]
        public string ParametroSaldoFinal { get; set; }
        /// <summary>
        /// Set at the start of _ExecutarValidacoes and read by the permission check and
        /// MontarClausulaWhere; it stays false if validation never ran.
        /// </summary>
        private bool UsaAutorizacaoDeCaixa { get; set; }

        #endregion

        #region 2-Inicializacoes

        /// <summary>
        /// Returns false with error E000A wrapping the pipeline's message when any rule fails;
        /// otherwise erroSistema stays null.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            // Must be set before the pipeline runs, because ValidarPermissaoCaixasParaPipeline
            // reads it; any of the values S, R or T enables authorization.
            this.UsaAutorizacaoDeCaixa = ObterParametroEmpresa("ATIVAR_RECURSO_CONTA/CAIXA_AUTORIZADO", this.dbContext).IsIn("S", "R", "T");
            erroSistema = null;
            var filtros = ((FiltrosLancamentosFatoFinanceiro)this.Filtros);
            // Rules are checked against the raw strings and arrays; the two rules on
            // FiltrarPeloTpODosDocumentosDaBaixa pass automatically unless it is "S", and the last
            // rule passes a message-returning check instead of a predicate.
            var resultadoValidacoes = new PipelineValidacoes<FiltrosLancamentosFatoFinanceiro>(filtros)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                .Adicionar(p => ValidarOIDs(p.ListaFiliais), "ListaFiliais possui OID inválido.")
                .Adicionar(p => ValidarOIDs(p.ListaTpOs), "ListaTpOs possui OID inválido.")
                .Adicionar(p => p.FiltrarPeloTpODosDocumentosDaBaixa != "S" || p.ListaTpOs?.Length > 0, "É necessário informar algum TpO quando vai filtrar pelo TpO dos documentos das baixas.")
                .Adicionar(p => p.FiltrarPeloTpODosDocumentosDaBaixa != "S" || p.SomenteLancamentosManuais != "S", "Não é possível mostrar somente lançamentos manuais quando vai filtrar pelo TpO dos documentos das baixas.")
                .Adicionar(p => ValidarOIDs(p.ListaContasCorrentesCaixas), "ListaContasCorrentesCaixas possui OID inválido.")
                .Adicionar(p => ValidarOIDs(p.ListaTiposDeDocumento), "ListaTiposDeDocumento possui OID inválido.")
                .Adicionar(p => ValidarIDs(p.ListaFontesReceita), "ListaFontesReceita possui ID inválido.")
                .Adicionar(p => p.DataInicial.PossuiValor() || p.DataFinal.PossuiValor(), "O período não foi informado.")
                .Adicionar(p => ValidarPeriodo(p.DataInicial, p.DataFinal, false), "Data inicial não pode ser maior que a data final.")
                .Adicionar(p => p.OrdemRelatorio == default || Enum.IsDefined(typeof(OrdenacaoRelatorioLancamentoTesouraria), p.OrdemRelatorio), $"Ordem do relatório é inválida [{filtros.OrdemRelatorio}]!")
                .Adicionar(p => ValidarPermissaoCaixasParaPipeline(p.ListaContasCorrentesCaixas))
            .Executar();

            if (!resultadoValidacoes.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        { "%mensagem" , resultadoValidacoes.Mensagem }
                    })
                };
            }

            return resultadoValidacoes.DadosValidos;
        }

        /// <summary>
        /// Reads the same raw filter object that validation checked, so it relies on the pipeline
        /// having rejected a null filter object.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = ((FiltrosLancamentosFatoFinanceiro)this.Filtros);

            this.ListaFiliais = new FiltroIn<int[]>(filtros.ListaFiliais, this.dbContext);
            this.ListaTpOs = new FiltroIn<int[]>(filtros.ListaTpOs, this.dbContext);
            this.ListaContasCorrentesCaixas = new FiltroIn<int[]>(filtros.ListaContasCorrentesCaixas, this.dbContext);
            this.Periodo = new FiltroPeriodo(filtros.DataInicial, filtros.DataFinal);
            this.OpcaoPeriodo = EnumHelper.GetEnumFromID<OpcoesPeriodo>(filtros.OpcaoPeriodo) ?? OpcoesPeriodo.Lancamento;
            this.DocumentoInicial = new FiltroMaiorOuIgual<string>(filtros.DocumentoInicial);
            this.DocumentoFinal = new FiltroMenorOuIgual<string>(filtros.DocumentoFinal);
            this.Conciliacao = EnumHelper.GetEnumFromStringValue<OpcoesConciliacao>(filtros.Conciliacao) ?? OpcoesConciliacao.Todos;
            this.Situacao = new FiltroOID(filtros.Situacao);
            this.ListaTiposDeDocumento = new FiltroIn<int[]>(filtros.ListaTiposDeDocumento, dbContext);
            this.FiltrarPeloTpODosDocumentosDaBaixa = filtros.FiltrarPeloTpODosDocumentosDaBaixa == "S";
            this.SomenteLancamentosManuais = filtros.SomenteLancamentosManuais == "S";
            this.ListaFontesReceita = new FiltroIn<int[]>(filtros.ListaFontesReceita, this.dbContext);
            // A zero or negative order becomes ContaCaixa, so MontarClausulaOrderBy never sees an
            // unset value from here.
            this.OrdemRelatorio = filtros.OrdemRelatorio > 0 ? filtros.OrdemRelatorio : (int)OrdenacaoRelatorioLancamentoTesouraria.ContaCaixa;
            this.FormatoDeSaida = filtros.FormatoSaidaSelecionado?.Nome;

            // With no branch filter, the report is limited to the branches the user is authorized
            // for.
            if (!ListaFiliais.FiltroPreenchido())
            {
                ListaFiliais.Valor = new ListarFiliaisAutorizadasPorUsuario()
                    .Executar(ParametrosImutaveis.OidUsuario, dbContext)
                    .RBang()
                    .Filiais
                    .Select(x => x.Oid).ToArray();

                // An empty authorization list becomes {0}, so the filter keeps one element rather
                // than an empty array.
                if (ListaFiliais.Valor.Length == 0)
                    ListaFiliais.Valor = new int[] { 0 };
            }
        }

        /// <summary>
        /// Builds the readable header strings; several of them need database lookups for names.
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParametroListaFiliais = _MontarParametroString(MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false));
            ParametroListaContasCorrentesCaixas = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaContasCorrentesCaixas));
            ParametroListaTiposDeDocumento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeDocumento));
            ParametroListaTpOs = _MontarParametroString(MontarListaFiltro.NomesTpOs(dbContext, ListaTpOs));
            ParametroPeriodo = _MontarParametroPeriodo(Periodo);
            ParametroFiltrarPeloTpODosDocumentosDaBaixa = _MontarParametroSimNao(FiltrarPeloTpODosDocumentosDaBaixa);
            ParametroSomenteLancamentosManuais = _MontarParametroSimNao(SomenteLancamentosManuais);
            // Looks up the situation's name in the same CATEGORIA_R group that the report query
            // joins for its Situacao column; it is empty when no situation was chosen.
            var situacao = Situacao.FiltroPreenchido() ? ExecutarSQL.ObterColuna<string>("NOME", "CATEGORIA_R", "RSUPER = 15091 AND CODIGO", Situacao.Valor.ToString(), this.dbContext) : "";
            ParametroSituacao = _MontarParametroString(situacao);
            // If either bound is set, both values are printed, for example "100 a 200", even when
            // one side is empty.
            ParametroDocumentos = _MontarParametroString((DocumentoInicial.FiltroPreenchido() || DocumentoFinal.FiltroPreenchido()) ? DocumentoInicial.Valor + " a " + DocumentoFinal.Valor : "");
            ParametroOpcaoPeriodo = _MontarParametroEnum(OpcaoPeriodo, OpcoesPeriodo.Lancamento);
            ParametroConciliacao = _MontarParametroEnum(Conciliacao, OpcoesConciliacao.Todos);
            ParametroOrdemRelatorio = _MontarParametroEnum<OrdenacaoRelatorioLancamentoTesouraria>(OrdemRelatorio);
            ParametroListaFontesReceita = _MontarParametroString(MontarListaFiltro.NomesFontesReceita(dbContext, ListaFontesReceita));
            // Becomes the string that MontarSelectRelatorio compares with "Sim"; any row in
            // FONTERECEITA turns the revenue-source column on for every run.
            ParametroMostrarFonteReceita = _MontarParametroSimNao(ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM FONTERECEITA (NOLOCK)", dbContext));
        }

        #endregion

        /// <summary>
        /// Closing balance is the opening balance plus the sum of Valor over the returned rows; for
        /// example, an opening of 100 and rows summing to -30 give 70.
        /// </summary>
        public override ResultadoOperacao<LancamentosFatoFinanceiroDataSet> _Carregar()
        {
            SqlQueryBuilder sql = MontarSelectRelatorio();

            var lstLancamentosMenosFalses = sql.BuscarDados<ObjetoFinalLancamentosFatoFinanceiro>(dbContext);
            // The balance covers the days before the period start, so the rows loaded above plus
            // this value give the position at the end of the period.
            var saldo = ApurarSaldo();
            var somatorio = lstLancamentosMenosFalses.Sum(x => x.Valor);

            Dados = lstLancamentosMenosFalses;
            ParametroSaldoInicial = FormatarNumero.Valor(saldo, 2);
            ParametroSaldoFinal = FormatarNumero.Valor((saldo + somatorio), 2);
            return ResultadoOperacao<LancamentosFatoFinanceiroDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Assembles the SELECT, FROM, WHERE and ORDER BY parts; the optional joins are added after
        /// the filter conditions are built.
        /// </summary>
        private SqlQueryBuilder MontarSelectRelatorio()
        {
            SqlQueryBuilder sql = new SqlQueryBuilder();
            // ContaCaixa joins the trimmed account with agency and bank only when their OIDs
            // exceed 7, for example "X / Y / Z" or just "X". The branch is the utilization
            // record's branch when one exists, otherwise the account's branch.
            sql.AddSelect("SELECT FF.OID OidFato, FF.DATA Lancamento, FF.VALOR Valor, (CASE WHEN FF.SINAL = -1 THEN 'D' ELSE 'C' END) AS Sinal,", false)
                .AddSelect("FF.CODIGO Codigo, FF.DISPONIBILIDADE Disponibilidade, FF.DATACONCILIADO Conciliacao, ", false)
                .AddSelect("(RTRIM(CC.CONTA_CAIXA) + (CASE WHEN CC.OIDAGENCIA > 7 THEN ' / ' + RTRIM(CC.AGENCIA) ELSE '' END) + (CASE WHEN CC.OIDBANCO > 7 THEN ' / ' + RTRIM(CC.BANCO) ELSE '' END)) AS ContaCaixa, ", false)
                .AddSelect("FF.CODIGO AS Documento, S.NOME AS Situacao, ISNULL(E.Descricao,'(Indeterminado)') AS Emissao, ", false)
                .AddSelect("FF.HISTORICO Historico, (CASE WHEN FF.TRANSFERENCIA = 1 THEN 'Sim' ELSE 'Não' END) AS Transferencia, TPO.NOME AS TpO, ", false)
                .AddSelect("FI.NOME AS Filial, FI.FILIAL AS CodigoFilial, ISNULL(U.RUTILIZADO, CC.OIDFILIAL) OidFilial", false);

            // The VALUES table maps emission codes 1 to 5 to descriptions, and unmatched codes
            // show as '(Indeterminado)'; the FILIALCAD join uses the same effective-branch
            // expression that the FI.OID filter relies on.
            sql.AddFrom("FROM FATOFINANCEIRO_R FF (NOLOCK) ", false)
                .AddFrom(" JOIN ITEM TPO (NOLOCK) ON TPO.OID = FF.RTPO ", false)
                .AddFrom(" JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = FF.RTIPO ", false)
                .AddFrom(" JOIN CAIXACONTAAGENCIABANCO_V CC (NOLOCK) ON CC.OID = FF.RFONTEPAGADORA", false)
                .AddFrom(" LEFT JOIN UTILIZACAO U (NOLOCK) ON U.RITEM = FF.OID ", false)
                .AddFrom(" JOIN FILIALCAD FI (NOLOCK) ON FI.OID = ISNULL(U.RUTILIZADO, CC.OIDFILIAL) ", false)
                .AddFrom(" LEFT JOIN (VALUES ", false)
                .AddFrom("        (1, 'Manual'), ", false)
                .AddFrom("        (2, 'Automática'), ", false)
                .AddFrom("        (3, 'Emitido eletronicamente'), ", false)
                .AddFrom("        (4, 'Estorno de Emissão'), ", false)
                .AddFrom("        (5, 'Estorno de Emissão Eletrônica') ", false)
                .AddFrom("      ) AS E(Codigo, Descricao) ON E.CODIGO = FF.EMISSAO ", false)
                .AddFrom(" LEFT JOIN (SELECT C.CODIGO, C.NOME FROM CATEGORIA_R C (NOLOCK) WHERE C.RSUPER = 15091) S ON S.CODIGO = CAST(FF.SITUACAO AS VARCHAR) ", false);

            // EMISSAO < 4 keeps only codes 1 to 3, so the two reversal descriptions in the VALUES
            // table never reach the output.
            sql.AddWhere("WHERE FF.OID > 7 ", false)
                .AddWhere("AND FF.EMISSAO < 4 ", false)
                .AddWhere("AND TPO.OID > 7 ", false);

            MontarClausulaWhere(sql);

            // When filtering by the settlement documents' TpO, only entries whose financial act
            // has one of the listed types are kept.
            if (FiltrarPeloTpODosDocumentosDaBaixa)
            {
                sql.AddFrom(" JOIN ATOFINANCEIRO ATO (NOLOCK) ON ATO.OID = FF.RATOFINANCEIRO ", false);
                sql.AddWhere("AND ATO.RTIPO IN ( 2372, 2718, 23724, 23744 )", false);
            }

            // Starts with a comma, so it is appended after the last base column.
            if (ParametroMostrarFonteReceita == "Sim")
            {
                sql.AddSelect(", FR.NOME FonteReceita", true);
                sql.AddFrom(" LEFT JOIN FONTERECEITA FR (NOLOCK) ON FR.ID = FF.TWIDFONTERECEITA ", false);
            }

            // Appends the tie-breakers from MontarClausulaOrderBy so that row order is
            // deterministic.
            sql.AddOrderBy("ORDER BY " + MontarClausulaOrderBy(), false);

            return sql;
        }

        /// <summary>
        /// Adds every user filter condition; unfilled filter objects are passed through as well,
        /// and conditions are written by hand only where AddWhereCondicao is not used.
        /// </summary>
        private void MontarClausulaWhere(SqlQueryBuilder sql)
        {
            // For example, OpcoesPeriodo.Conciliacao makes the period filter apply to
            // FF.DATACONCILIADO.
            string campoData = OpcaoPeriodo == OpcoesPeriodo.Disponibilidade ? "FF.DISPONIBILIDADE" :
                OpcaoPeriodo == OpcoesPeriodo.Conciliacao ? "FF.DATACONCILIADO" :
                "FF.DATA";

            sql.AddWhereCondicao(campoData, Periodo, false);
            sql.AddWhereCondicao("FI.OID", ListaFiliais, false);
            sql.AddWhereCondicao("FF.RTIPO", ListaTiposDeDocumento, false);
            sql.AddWhereCondicao("FF.RFONTEPAGADORA", ListaContasCorrentesCaixas, false);
            sql.AddWhereCondicao("FF.TWIDFONTERECEITA", ListaFontesReceita, false);
            sql.AddWhereCondicao("FF.CODIGO", DocumentoInicial, false);
            sql.AddWhereCondicao("FF.CODIGO", DocumentoFinal, false);

            // Without a chosen situation, rows with a situation of 0 or less are still excluded.
            if (Situacao.FiltroPreenchido())
                sql.AddWhereCondicao("FF.SITUACAO", Situacao, false);
            else
                sql.AddWhere("AND FF.SITUACAO > 0", false);

            if (Conciliacao == OpcoesConciliacao.Conciliados)
                sql.AddWhere("AND FF.DATACONCILIADO IS NOT NULL", false);
            else if (Conciliacao == OpcoesConciliacao.NaoConciliados)
                sql.AddWhere("AND FF.DATACONCILIADO IS NULL", false);

            // In this mode, the TpO list is matched against the TpO of the origin documents of
            // actions that share the entry's financial act, not against FF.RTPO; its parameters
            // are added to the builder's own parameter set.
            if (FiltrarPeloTpODosDocumentosDaBaixa)
            {
                if (ListaTpOs.FiltroPreenchido())
                    sql.AddWhere("AND EXISTS( SELECT 1 FROM ACAOFINANCEIRA ACAO JOIN DOCDEORIGEM DO ON DO.OID = ACAO.RCONTA ", false)
                        .AddWhere("     WHERE ACAO.RATOFINANCEIRO = FF.RATOFINANCEIRO AND " + SqlHelper.ToSqlWhere("DO.RTPO", ListaTpOs, sql.ParametrosSql) + " ) ", false);
            }
            else
                sql.AddWhereCondicao("FF.RTPO", ListaTpOs, false);

            // Manual entries are identified by a financial-act reference of 7 or less; validation
            // prevents combining this with the settlement-TpO mode.
            if (SomenteLancamentosManuais)
                sql.AddWhere("AND FF.RATOFINANCEIRO <= 7", false);

            // When authorization is active and no accounts were chosen, only accounts linked to
            // the current user in AGRUPAMENTO under that role are shown; chosen accounts were
            // already checked during validation.
            if (UsaAutorizacaoDeCaixa && !ListaContasCorrentesCaixas.FiltroPreenchido())
                sql.AddWhere($"AND FF.RFONTEPAGADORA IN ( SELECT RITEM FROM AGRUPAMENTO WHERE RGRUPO = {ParametrosImutaveis.OidUsuario} AND RPAPEL = 30797 )", false);
        }

        /// <summary>
        /// Falls back to ContaCaixa for any unmatched value; for example, 3 yields "ContaCaixa,
        /// Lancamento, Documento, OidFato", using the SELECT aliases.
        /// </summary>
        private string MontarClausulaOrderBy()
        {
            var ordem = "";

            if (OrdemRelatorio == (int)OrdenacaoRelatorioLancamentoTesouraria.ContaCaixa)
                ordem = "ContaCaixa";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioLancamentoTesouraria.Lancamento)
                ordem = "Lancamento";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioLancamentoTesouraria.Disponibilidade)
                ordem = "Disponibilidade";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioLancamentoTesouraria.Conciliacao)
                ordem = "Conciliacao";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioLancamentoTesouraria.ContaCaixaMaisLancamento)
                ordem = "ContaCaixa, Lancamento";
            else
                ordem = "ContaCaixa";

            ordem += ", Documento, OidFato";

            return ordem;
        }


        /// <summary>
        /// With no start date, the opening balance is 0, so the closing balance equals the sum of
        /// the listed rows.
        /// </summary>
        protected decimal ApurarSaldo()
        {
            if (Periodo.DataInicial.PossuiValor())
            {
                // Asks for the balance up to the day before the period start, using the same
                // accounts, branches and date basis (availability or reconciliation) as the
                // report.
                var inputApuracao = new ApurarSaldoCaixasBancariasInput()
                {
                    CaixaBancariaOid = ListaContasCorrentesCaixas?.Valor,
                    FilialOid = ListaFiliais?.Valor,
                    DataFinal = Periodo.DataInicial.Value.AddDays(-1),
                    FiltrarPorDisponibilidade = OpcaoPeriodo == OpcoesPeriodo.Disponibilidade,
                    FiltrarPorConciliacao = OpcaoPeriodo == OpcoesPeriodo.Conciliacao,
                    SaldoAnterior = true
                };
                var caixaBancarias = new ApurarSaldoCaixasBancarias().Executar(inputApuracao, dbContext).RBang();

                // Totals the balances of all returned accounts into a single opening figure.
                return caixaBancarias.Sum(x => x.Saldo);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads a company-level parameter for the current company by its internal name and returns
        /// its value as text.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            var inputParametro = new ObterParametroInput()
            {
                NomeInterno = nomeInterno,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            return new ObterParametros().Executar(inputParametro, dbContext: dbContext).RBang().Valor;
        }

        /// <summary>
        /// Returns null when authorization is off, no accounts were given, or every account is
        /// authorized; otherwise it returns a message listing each account the user lacks.
        /// </summary>
        protected string ValidarPermissaoCaixasParaPipeline(int[] oidCaixa)
        {
            // The query selects the given accounts that have no AGRUPAMENTO row for this user and
            // role, sorted by name.
            if (this.UsaAutorizacaoDeCaixa && oidCaixa != null && oidCaixa.Length > 0)
            {
                var sql = new SqlTextBuilder();
                sql.Adicionar("SELECT C.NOME ")
                    .Adicionar("FROM CAIXABANCARIA_R C ")
                    .AdicionarWhere(SqlHelper.ToSqlWhere("C.OID", oidCaixa, "="))
                    .Adicionar("AND NOT EXISTS ( SELECT 1 FROM AGRUPAMENTO A ")
                    .Adicionar($"             WHERE A.RITEM = C.OID AND A.RGRUPO = {ParametrosImutaveis.OidUsuario} AND A.RPAPEL = 30797 )")
                    .Adicionar("ORDER BY C.NOME ");

                var lstNomeCaixas = sql.BuscarDadosDinamicos(dbContext);

                var nomesCaixasSemAutorizacao = "";
                // Builds the names with line breaks between them and none before the first.
                foreach (dynamic nomeCaixa in lstNomeCaixas)
                {
                    nomesCaixasSemAutorizacao += (nomesCaixasSemAutorizacao == "" ? "" : Environment.NewLine) + nomeCaixa.NOME;
                }

                if (nomesCaixasSemAutorizacao != "")
                {
                    // The heading is plural when more than one row came back; for example, two
                    // accounts give the plural heading, a blank line, then two names on separate
                    // lines.
                    return (lstNomeCaixas.Count > 1 ? "Você não tem autorização para os seguintes caixas/contas:" : "Você não tem autorização para o seguinte caixa/conta")
                        + Environment.NewLine + Environment.NewLine + nomesCaixasSemAutorizacao;
                }
            }
            return null;
        }

        /// <summary>
        /// Offers every OrdenacaoRelatorioLancamentoTesouraria value as a sort choice, which is the
        /// same set that validation accepts.
        /// </summary>
        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioLancamentoTesouraria>();
        }

        /// <summary>
        /// Filter names come from nameof, so renaming Conciliacao or Periodo changes the names the
        /// caller receives; the Periodo entry lists OpcoesPeriodo values, the choice of date basis.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            var opcoesFiltros = new List<OpcoesFiltroDatasetOutput>()
            {
                new OpcoesFiltroDatasetOutput() { NomeFiltro = nameof(Conciliacao), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesConciliacao>() },
                new OpcoesFiltroDatasetOutput() { NomeFiltro = nameof(Periodo), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesPeriodo>() }
            };
            return opcoesFiltros;
        }
    }
}
