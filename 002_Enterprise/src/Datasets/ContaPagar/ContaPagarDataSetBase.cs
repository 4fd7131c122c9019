/*
 * Builds the accounts-payable report dataset: it validates the incoming filter object, turns it
 * into typed filter properties and display parameter strings, and then loads and enriches the
 * report rows. Loading first writes the matching account OIDs into a temporary table through a
 * dynamic WHERE clause. When management plans are involved it builds a second temporary table that
 * can also trim the first. Projected charges and the detail SELECT are then read by joining that
 * table. Each row gets days late, projected charges and discounts, a business-day due date, an
 * amount due and a grouping key before being mapped to the caller's type. State passes between
 * steps only through instance properties, so _InicializaFiltros must run before
 * _InicializaParametros, and both before _CarregarDadosPorModelo.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Financeiro;
using Enterprise.Utils;
using Enterprise.Utils.Mapper;
using GalraRo.Core;
using System.ComponentModel;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Erros;

namespace Enterprise.Datasets.ContaPagar
{
    using Enterprise.ProjetoWeb.Core;

    /// <summary>
    /// Abstract base that subclasses specialise by choosing the output type T passed to
    /// _CarregarDadosPorModelo and, optionally, by setting ModeloAnalitico; all filtering, SQL
    /// building and row calculation live here.
    /// </summary>
    public abstract class ContaPagarDataSetBase : Dataset<ContaPagarDataSetBase>
    {
        /// <summary>
        /// Only this constructor creates the two TabelaTemporaria objects, so an instance must be
        /// built through it before _CarregarDadosPorModelo is called; the access menu code and JSON
        /// serialisation are fixed for every subclass.
        /// </summary>
        public ContaPagarDataSetBase(EnterpriseDBContext dbContext, FiltrosAnaliticoSinteticoContaPagar filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "30";
            SerializarFormato = FormatoSerializacao.Json;
            TabelaContaPagarTemp = new TabelaTemporaria();
            TabelaGerencialTemp = new TabelaTemporaria();
        }

        /// <summary>
        /// Leaves every filter, parameter and both temporary-table properties at their defaults;
        /// the base class's parameterless constructor decides anything else.
        /// </summary>
        public ContaPagarDataSetBase() : base()
        {
        }

        #region Filtros DataSet

        /// <summary>
        /// Typed filters rebuilt from FiltrosAnaliticoSinteticoContaPagar on each
        /// _InicializaFiltros call; the SQL builders in this class read them, not the raw filter
        /// object.
        /// </summary>
        public FiltroIn<int[]> ListaFiliais { get; set; }
        public FiltroIn<int[]> ListaEmitentes { get; set; }
        public FiltroIn<int[]> ListaTpOs { get; set; }
        public FiltroPeriodo PeriodoVencimento { get; set; }
        public FiltroPeriodo PeriodoChegada { get; set; }
        public FiltroPeriodo PeriodoConsolidacao { get; set; }
        public FiltroPeriodo PeriodoProgramacao { get; set; }
        public FiltroOID LocalPortador { get; set; }
        public FiltroOID Situacao { get; set; }
        /// <summary>
        /// Holds the parsed cartório option; NaoSeAplica is the fallback when the incoming id does
        /// not match any member.
        /// </summary>
        public OpcoesSituacaoCartorio SituacaoCartorio { get; set; }
        public FiltroPeriodo PeriodoCartorio { get; set; }
        public FiltroIn<int[]> ListaTiposDeDocumento { get; set; }
        public FiltroIn<int[]> ListaClassificacoesFornecedores { get; set; }
        public FiltroOID TipoDeVencimento { get; set; }
        public FiltroOID FormaDePagamento { get; set; }
        public OpcoesSituacaoPrevisao SituacaoPrevisao { get; set; }
        public OpcoesContidoBordero ContidoBordero { get; set; }
        public FiltroIn<int[]> ListaBorderos { get; set; }
        public FiltroIgual<string> ArquivoAgendamento { get; set; }
        public OpcoesContasAutorizadas ContasAutorizadas { get; set; }
        public bool MostrarRazaoSocialFornecedor { get; set; }
        public bool MostrarFornecedorOrigem { get; set; }
        /// <summary>
        /// When true, open accounts whose programming date lies after today use that date, instead
        /// of today, as the reference payment date for projected charges.
        /// </summary>
        public bool UsarDataProgamacaoParaEncargo { get; set; }
        /// <summary>
        /// When false, each row's Vencimento is replaced by the next business day before grouping
        /// and output.
        /// </summary>
        public bool MostrarVencimentoSemMoverDiaUtil { get; set; }
        /// <summary>
        /// When true, rows whose supplier is Lib.Constantes.ItemIndeterminado show the TpO name in
        /// the Fornecedor column.
        /// </summary>
        public bool MostrarTpONoLugarDeFornecedorIndeterminado { get; set; }
        public bool MostrarContasGerenciais { get; set; }
        public FiltroIn<int[]> ListaFontesReceita { get; set; }
        public FiltroOID PlanoGerencial1 { get; set; }
        public FiltroOID ContaInicialPlanoGerencial1 { get; set; }
        public FiltroOID ContaFinalPlanoGerencial1 { get; set; }
        public FiltroOID PlanoGerencial2 { get; set; }
        public bool MostrarTotalDeDocumentos { get; set; }
        public bool MostrarDataProgramacao { get; set; }
        public bool MostrarBancoCreditoContaCorrente { get; set; }
        public FiltroPeriodo PeriodoPagamentoAgendamento { get; set; }
        public FiltroOID CriadoPor { get; set; }
        public int OrdemRelatorio { get; set; }
        private string? FormatoDeSaida { get; set; }
        /// <summary>
        /// When a subclass sets this to true before _InicializaFiltros runs, ModeloRelatorio is
        /// forced to 1 (Analitico), whatever the filter object sent.
        /// </summary>
        protected bool ModeloAnalitico { get; set; }
        protected int ModeloRelatorio { get; set; }

        #endregion

        #region Outros atributos

        /// <summary>
        /// Holds the account OIDs selected by the WHERE clause; the encargos query, the detail
        /// SELECT and the management-movement query all join this table by name.
        /// </summary>
        protected TabelaTemporaria TabelaContaPagarTemp { get; set; }
        protected TabelaTemporaria TabelaGerencialTemp { get; set; }
        /// <summary>
        /// When set through DefinirDataParaTeste, it replaces the database clock as "today" in day
        /// and charge calculations.
        /// </summary>
        protected DateTime? DataParaTeste { get; set; }
        /// <summary>
        /// Filled in _InicializaParametros from a general parameter and read later by
        /// MontarClausulaWhere, so the authorised-account condition depends on
        /// _InicializaParametros having run first.
        /// </summary>
        protected bool ExigeAutorizacaoPagamentoPorCentroCusto { get; set; }

        #endregion

        #region Parametros

        /// <summary>
        /// Display strings for the report header, marked with [Parametro]; each one is filled in
        /// _InicializaParametros from the typed filter of the same base name.
        /// </summary>
        [Parametro]
        public string ParametroListaFiliais { get; set; }
        [Parametro]
        public string ParametroListaEmitentes { get; set; }
        [Parametro]
        public string ParametroListaTpOs { get; set; }
        [Parametro]
        public string ParametroPeriodoVencimento { get; set; }
        [Parametro]
        public string ParametroPeriodoChegada { get; set; }
        [Parametro]
        public string ParametroPeriodoConsolidacao { get; set; }
        [Parametro]
        public string ParametroPeriodoProgramacao { get; set; }
        [Parametro]
        public string ParametroLocalPortador { get; set; }
        [Parametro]
        public string ParametroSituacao { get; set; }
        [Parametro]
        public string ParametroSituacaoCartorio { get; set; }
        [Parametro]
        public string ParametroPeriodoCartorio { get; set; }
        [Parametro]
        public string ParametroListaTiposDeDocumento { get; set; }
        [Parametro]
        public string ParametroListaClassificacoesFornecedores { get; set; }
        [Parametro]
        public string ParametroTipoDeVencimento { get; set; }
        [Parametro]
        public string ParametroFormaDePagamento { get; set; }
        [Parametro]
        public string ParametroSituacaoPrevisao { get; set; }
        [Parametro]
        public string ParametroContidoBordero { get; set; }
        [Parametro]
        public string ParametroListaBorderos { get; set; }
        [Parametro]
        public string ParametroArquivoAgendamento { get; set; }
        [Parametro]
        public string ParametroContasAutorizadas { get; set; }
        [Parametro]
        public string ParametroPeriodoPagamentoAgendamento { get; set; }
        [Parametro]
        public string ParametroMostrarRazaoSocialFornecedor { get; set; }
        [Parametro]
        public string ParametroMostrarFornecedorOrigem { get; set; }
        [Parametro]
        public string ParametroUsarDataProgamacaoParaEncargo { get; set; }
        [Parametro]
        public string ParametroMostrarVencimentoSemMoverDiaUtil { get; set; }
        [Parametro]
        public string ParametroMostrarTpONoLugarDeFornecedorIndeterminado { get; set; }
        [Parametro]
        public string ParametroMostrarContasGerenciais { get; set; }
        [Parametro]
        public string ParametroListaFontesReceita { get; set; }
        [Parametro]
        public string ParametroMostrarTotalDeDocumentos { get; set; }
        [Parametro]
        public string ParametroMostrarDataProgramacao { get; set; }
        [Parametro]
        public string ParametroMostrarBancoCreditoContaCorrente { get; set; }
        [Parametro]
        public string ParametroPlanoGerencial1 { get; set; }
        [Parametro]
        public string ParametroContaInicialPlanoGerencial1 { get; set; }
        [Parametro]
        public string ParametroContaFinalPlanoGerencial1 { get; set; }
        [Parametro]
        public string ParametroPlanoGerencial2 { get; set; }
        [Parametro]
        public string ParametroCriadoPor { get; set; }
        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }
        /// <summary>
        /// Also switches the detail SELECT: the fonte-de-receita column and join are added only
        /// when this holds "Sim".
        /// </summary>
        [Parametro]
        public string ParametroMostrarFonteReceita { get; set; }
        /// <summary>
        /// Also switches the detail SELECT: the approver lookups are added only when this holds
        /// "Sim".
        /// </summary>
        [Parametro]
        public string ParametroMostrarAprovador { get; set; }

        #endregion

        #region Enum

        /// <summary>
        /// The integer values are the ids accepted in OrdemRelatorio; validation also lets 0
        /// through, and _InicializaFiltros then treats 0 as Fornecedor (1).
        /// </summary>
        public enum OrdenacaoRelatorioContaPagar : int
        {
            [Description("Fornecedor")]
            Fornecedor = 1,
            [Description("Vencimento")]
            Vencimento = 2,
            [Description("Portador + Vencimento")]
            PortadorMaisVencimento = 3,
            [Description("Portador + Fornecedor")]
            PortadorMaisFornecedor = 4,
            [Description("Fornecedor + Vencimento (Quebra)")]
            FornecedorMaisVencimento = 5
        }

        /// <summary>
        /// The first StringValue argument ("A", "S", "N") is the code parsed from the filter by
        /// GetEnumFromStringValue; an unmatched code becomes Ambos.
        /// </summary>
        public enum OpcoesContasAutorizadas : int
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("S", "Sim")]
            Sim = 2,
            [StringValue("N", "Não")]
            Nao = 3
        }

        /// <summary>
        /// Parsed by its first StringValue code, so "C" means EmBordero and "S" means SemBordero;
        /// any other code becomes Ambos, which adds no bordero condition.
        /// </summary>
        public enum OpcoesContidoBordero : int
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("C", "Em Borderô")]
            EmBordero = 2,
            [StringValue("S", "Sem Borderô")]
            SemBordero = 3

        }

        public enum OpcoesModeloRelatorio : int
        {
            [Description("Analítico")]
            Analitico = 1,
            [Description("Sintético")]
            Sintetico = 2
        }

        /// <summary>
        /// The single options 1 to 3 and the combinations 10 to 13 each expand to a list of
        /// SITUACAOPROTESTO codes in MontarClausulaWhere; NaoSeAplica (7) has no case there and
        /// expands to an empty list.
        /// </summary>
        public enum OpcoesSituacaoCartorio : int
        {
            [Description("Não se aplica")]
            NaoSeAplica = 7,
            [Description("Cartório")]
            Cartorio = 1,
            [Description("Protesto")]
            Protesto = 2,
            [Description("Juízo")]
            Juizo = 3,
            [Description("Protesto e Cartório")]
            ProtestoECartorio = 10,
            [Description("Protesto e Juízo")]
            ProtestoEJuizo = 11,
            [Description("Cartório e Juízo")]
            CartorioEJuizo = 12,
            [Description("Todos")]
            Todos = 13
        }

        public enum OpcoesSituacaoPrevisao : int
        {
            [Description("Previsto")]
            Previsto = 1,
            [Description("Consolidado")]
            Consolidado = 2,
            [Description("Confirmado")]
            Confirmado = 3,
            [Description("Liberado")]
            Liberado = 4,
            [Description("Todos - Consolidado")]
            TodosMenosConsolidado = 10,
            [Description("Previsto + Confirmado")]
            PrevistoMaisConfirmado = 11,
            [Description("Confirmado + Consolidado")]
            ConfirmadoMaisConsolidado = 12,
            [Description("Confirmado + Liberado")]
            ConfirmadoMaisLiberado = 13,
            [Description("Todos")]
            Todos = 7
        }
        #endregion

        #region Validações
        /// <summary>
        /// Checks the raw filter object through a chain of predicate/message pairs; on failure it
        /// builds error E000A with the pipeline's message placed into the %mensagem slot, and
        /// returns whether the data is valid.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            erroSistema = null;
            var filtros = (FiltrosAnaliticoSinteticoContaPagar)Filtros!;
            // Period rules compare the initial and final values of each pair, and the two enum
            // rules use Enum.IsDefined on the integer, so ModeloRelatorio 3 fails while
            // OrdemRelatorio 0 passes.
            var resultado = new Validacoes.PipelineValidacoes<FiltrosAnaliticoSinteticoContaPagar>(filtros)
                .Adicionar(x => x != null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                .Adicionar(p => p.ModeloRelatorio > 0 && Enum.IsDefined(typeof(OpcoesModeloRelatorio), p.ModeloRelatorio), $"Modelo do relatório é inválido [{filtros.ModeloRelatorio}]!")
                .Adicionar(p => Validacoes.Validadores.ValidarOIDs(p.ListaFiliais!), "ListaFiliais possui OID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarOIDs(p.ListaTpOs!), "ListaTpOs possui OID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarOIDs(p.ListaTiposDeDocumento!), "ListaTiposDeDocumento possui OID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarOIDs(p.ListaEmitentes!), "ListaEmitentes possui OID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarOIDs(p.ListaClassificacoesFornecedores!), "ListaClassificacoesFornecedores possui OID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarIDs(p.ListaFontesReceita!), "ListaFontesReceita possui ID inválido.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.ChegadaInicial, p.ChegadaFinal, false), "Emissão Inicial não pode ser maior que Emissão Final.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.VencimentoInicial, p.VencimentoFinal, false), "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.DataProgramacaoInicial, p.DataProgramacaoFinal, false), "Data de Programação Inicial não pode ser maior que data de Programação Final.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.DataCartorioInicial, p.DataCartorioFinal, false), "Data de Cartório Inicial não pode ser maior que data de Cartório Final.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.DataConsolidacaoInicial, p.DataConsolidacaoFinal, false), "Data de Consolidação Inicial não pode ser maior que data de Consolidação Final.")
                .Adicionar(p => Validacoes.Validadores.ValidarPeriodo(p.DataPagamentoAgendamentoInicial, p.DataPagamentoAgendamentoFinal, false), "Data de Pagamento Agendamento Inicial não pode ser maior que data de Pagamento Agendamento Final.")
                .Adicionar(p => p.OrdemRelatorio == 0 || Enum.IsDefined(typeof(OrdenacaoRelatorioContaPagar), p.OrdemRelatorio), $"Ordem do relatório é inválida [{filtros.OrdemRelatorio}]!")
                .Executar();

            // The error message text comes from ObterMensagemErro, looked up by the same code, so
            // the pipeline message becomes part of a configured template.
            if (!resultado.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultado.Mensagem })
                };
            }

            // When the result is true, erroSistema stays null, as set at the top.
            return resultado.DadosValidos;
        }
        #endregion

        #region Métodos override
        /// <summary>
        /// Turns the raw filter object into typed filters. Enum options fall back to fixed
        /// defaults, and the yes/no flags are true only for the exact string "S", so "s", "N", an
        /// empty string or null all give false.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosAnaliticoSinteticoContaPagar)Filtros!;

            // The analytic subclass switch wins over the incoming model number.
            ModeloRelatorio = ModeloAnalitico ? 1 : filtros.ModeloRelatorio;
            ListaFiliais = new FiltroIn<int[]>(filtros.ListaFiliais, dbContext);
            ListaEmitentes = new FiltroIn<int[]>(filtros.ListaEmitentes, dbContext);
            ListaTpOs = new FiltroIn<int[]>(filtros.ListaTpOs, dbContext);
            PeriodoVencimento = new FiltroPeriodo(filtros.VencimentoInicial, filtros.VencimentoFinal);
            PeriodoChegada = new FiltroPeriodo(filtros.ChegadaInicial, filtros.ChegadaFinal);
            PeriodoConsolidacao = new FiltroPeriodo(filtros.DataConsolidacaoInicial, filtros.DataConsolidacaoFinal);
            PeriodoProgramacao = new FiltroPeriodo(filtros.DataProgramacaoInicial, filtros.DataProgramacaoFinal);
            LocalPortador = new FiltroOID(filtros.LocalPortador);
            Situacao = new FiltroOID(filtros.Situacao);
            // Cartório and previsão options are matched by numeric id; bordero and authorisation
            // options are matched by letter code, as their enums declare.
            SituacaoCartorio = EnumHelper.GetEnumFromID<OpcoesSituacaoCartorio>(filtros.SituacaoCartorio) ?? OpcoesSituacaoCartorio.NaoSeAplica;
            PeriodoCartorio = new FiltroPeriodo(filtros.DataCartorioInicial, filtros.DataCartorioFinal);
            PeriodoPagamentoAgendamento = new FiltroPeriodo(filtros.DataPagamentoAgendamentoInicial, filtros.DataPagamentoAgendamentoFinal);
            ListaTiposDeDocumento = new FiltroIn<int[]>(filtros.ListaTiposDeDocumento, dbContext);
            ListaClassificacoesFornecedores = new FiltroIn<int[]>(filtros.ListaClassificacoesFornecedores, dbContext);
            TipoDeVencimento = new FiltroOID(filtros.TipoDeVencimento);
            FormaDePagamento = new FiltroOID(filtros.FormaDePagamento);
            SituacaoPrevisao = EnumHelper.GetEnumFromID<OpcoesSituacaoPrevisao>(filtros.SituacaoPrevisao) ?? OpcoesSituacaoPrevisao.TodosMenosConsolidado;
            ContidoBordero = EnumHelper.GetEnumFromStringValue<OpcoesContidoBordero>(filtros.ContidoBordero) ?? OpcoesContidoBordero.Ambos;
            ListaBorderos = new FiltroIn<int[]>(filtros.ListaBorderos, dbContext);
            ArquivoAgendamento = new FiltroIgual<string>(filtros.ArquivoAgendamento);
            ContasAutorizadas = EnumHelper.GetEnumFromStringValue<OpcoesContasAutorizadas>(filtros.ContasAutorizadas) ?? OpcoesContasAutorizadas.Ambos;
            ListaFontesReceita = new FiltroIn<int[]>(filtros.ListaFontesReceita, dbContext);
            // A plain string comparison against "S", matching the "S"/"N" convention used for all
            // of these checkbox filters.
            MostrarRazaoSocialFornecedor = filtros.MostrarRazaoSocialFornecedor == "S";
            MostrarFornecedorOrigem = filtros.MostrarFornecedorOrigem == "S";
            UsarDataProgamacaoParaEncargo = filtros.UsarDataProgamacaoParaEncargo == "S";
            MostrarVencimentoSemMoverDiaUtil = filtros.MostrarVencimentoSemMoverDiaUtil == "S";
            MostrarTpONoLugarDeFornecedorIndeterminado = filtros.MostrarTpONoLugarDeFornecedorIndeterminado == "S";
            MostrarContasGerenciais = filtros.MostrarContasGerenciais == "S";
            MostrarTotalDeDocumentos = filtros.MostrarTotalDeDocumentos == "S";
            MostrarDataProgramacao = filtros.MostrarDataProgramacao == "S";
            MostrarBancoCreditoContaCorrente = filtros.MostrarBancoCreditoContaCorrente == "S";
            PlanoGerencial1 = new FiltroOID(filtros.PlanoGerencial1);
            ContaInicialPlanoGerencial1 = new FiltroOID(filtros.ContaInicialPlanoGerencial1);
            ContaFinalPlanoGerencial1 = new FiltroOID(filtros.ContaFinalPlanoGerencial1);
            PlanoGerencial2 = new FiltroOID(filtros.PlanoGerencial2);
            CriadoPor = new FiltroOID(filtros.CriadoPor);
            // Any value of 0 or below becomes Fornecedor (1), so MontarClausulaOrderBy and the
            // Grupo1 switch always receive a defined option when validation has passed.
            OrdemRelatorio = filtros.OrdemRelatorio > 0 ? filtros.OrdemRelatorio : (int)OrdenacaoRelatorioContaPagar.Fornecedor;
            FormatoDeSaida = filtros.FormatoSaidaSelecionado?.Nome;

            // With no filial chosen, the report is limited to the filiais the current user is
            // authorised for, rather than left unrestricted.
            if (!ListaFiliais.FiltroPreenchido())
            {
                ListaFiliais.Valor = new ListarFiliaisAutorizadasPorUsuario()
                    .Executar(ParametrosImutaveis.OidUsuario, dbContext)
                    .RBang()
                    .Filiais
                    .Select(x => x.Oid)
                    .ToArray();

                // A user with no authorised filial gets the single value 0, so the filial list
                // never stays empty when it becomes the CP.RDESTINATARIO condition.
                if (ListaFiliais.Valor.Length == 0)
                    ListaFiliais.Valor = new[] { 0 };
            }
        }

        /// <summary>
        /// Resolves each typed filter into readable names for the report header, using "Não" when a
        /// string filter has nothing to show. It also sets ExigeAutorizacaoPagamentoPorCentroCusto
        /// and the two show-column parameters that the SQL builders later test, so it must run
        /// before _CarregarDadosPorModelo.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // List filters are turned into names with database lookups through MontarListaFiltro,
            // one call per list, so each list filter costs one or more queries here.
            ParametroListaFiliais = _MontarParametroString(MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false), "Não");
            ParametroListaEmitentes = _MontarParametroString(MontarListaFiltro.NomesPessoas(dbContext, ListaEmitentes), "Não");
            ParametroListaTpOs = _MontarParametroString(MontarListaFiltro.NomesTpOs(dbContext, ListaTpOs), "Não");
            ParametroListaTiposDeDocumento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeDocumento), "Não");
            ParametroListaBorderos = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaBorderos), "Não");
            ParametroListaClassificacoesFornecedores = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaClassificacoesFornecedores), "Não");
            ParametroPeriodoChegada = _MontarParametroPeriodo(PeriodoChegada);
            ParametroPeriodoVencimento = _MontarParametroPeriodo(PeriodoVencimento);
            ParametroPeriodoProgramacao = _MontarParametroPeriodo(PeriodoProgramacao);
            ParametroPeriodoConsolidacao = _MontarParametroPeriodo(PeriodoConsolidacao);
            ParametroPeriodoCartorio = _MontarParametroPeriodo(PeriodoCartorio);
            ParametroPeriodoPagamentoAgendamento = _MontarParametroPeriodo(PeriodoPagamentoAgendamento);
            ParametroMostrarRazaoSocialFornecedor = _MontarParametroSimNao(MostrarRazaoSocialFornecedor);
            ParametroMostrarFornecedorOrigem = _MontarParametroSimNao(MostrarFornecedorOrigem);
            ParametroUsarDataProgamacaoParaEncargo = _MontarParametroSimNao(UsarDataProgamacaoParaEncargo);
            ParametroMostrarVencimentoSemMoverDiaUtil = _MontarParametroSimNao(MostrarVencimentoSemMoverDiaUtil);
            ParametroMostrarTpONoLugarDeFornecedorIndeterminado = _MontarParametroSimNao(MostrarTpONoLugarDeFornecedorIndeterminado);
            ParametroMostrarContasGerenciais = _MontarParametroSimNao(MostrarContasGerenciais);
            ParametroMostrarTotalDeDocumentos = _MontarParametroSimNao(MostrarTotalDeDocumentos);
            ParametroMostrarDataProgramacao = _MontarParametroSimNao(MostrarDataProgramacao);
            ParametroMostrarBancoCreditoContaCorrente = _MontarParametroSimNao(MostrarBancoCreditoContaCorrente);
            ParametroLocalPortador = _MontarParametroString(LocalPortador.ObterNome(dbContext), "Não");
            ParametroSituacao = _MontarParametroString(Situacao.ObterNome(dbContext), "Não");
            ParametroTipoDeVencimento = _MontarParametroString(TipoDeVencimento.ObterNome(dbContext), "Não");
            ParametroFormaDePagamento = _MontarParametroString(FormaDePagamento.ObterNome(dbContext), "Não");
            ParametroCriadoPor = _MontarParametroString(CriadoPor.ObterNome(dbContext), "Não");
            ParametroPlanoGerencial1 = _MontarParametroString(PlanoGerencial1.ObterNome(dbContext), "Não");
            ParametroContaInicialPlanoGerencial1 = _MontarParametroString(ContaInicialPlanoGerencial1.ObterDescricaoContaContabil(dbContext), "Não");
            ParametroContaFinalPlanoGerencial1 = _MontarParametroString(ContaFinalPlanoGerencial1.ObterDescricaoContaContabil(dbContext), "Não");
            ParametroPlanoGerencial2 = _MontarParametroString(PlanoGerencial2.ObterNome(dbContext), "Não");
            ParametroContidoBordero = _MontarParametroEnum(ContidoBordero, OpcoesContidoBordero.Ambos);
            ParametroContasAutorizadas = _MontarParametroEnum(ContasAutorizadas, OpcoesContasAutorizadas.Ambos);
            ParametroSituacaoPrevisao = _MontarParametroEnum(SituacaoPrevisao, OpcoesSituacaoPrevisao.TodosMenosConsolidado);
            ParametroSituacaoCartorio = _MontarParametroEnum(SituacaoCartorio, OpcoesSituacaoCartorio.NaoSeAplica);
            ParametroArquivoAgendamento = _MontarParametroString(ArquivoAgendamento, "Não");
            ParametroOrdemRelatorio = _MontarParametroEnum<OrdenacaoRelatorioContaPagar>(OrdemRelatorio);
            ParametroListaFontesReceita = _MontarParametroString(MontarListaFiltro.NomesFontesReceita(dbContext, ListaFontesReceita), "Não");
            // The fonte-de-receita column is shown only when the FONTERECEITA table has at least
            // one row, whatever ListaFontesReceita holds.
            ParametroMostrarFonteReceita = _MontarParametroSimNao(ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM FONTERECEITA (NOLOCK)", dbContext, null));
            // The parameter value is upper-cased before the comparison, so both "s" and "S" enable
            // approval by cost centre; this also turns on the approver column.
            ExigeAutorizacaoPagamentoPorCentroCusto = ObterParametroGeral("EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO", dbContext).ToUpper() == "S";
            ParametroMostrarAprovador = _MontarParametroSimNao(ExigeAutorizacaoPagamentoPorCentroCusto);
        }

        /// <summary>
        /// Runs the whole load for one report. It fills the account temporary table, reads
        /// projected encargos for those accounts and runs the detail SELECT. For each row it
        /// computes days late, adds projected charges and discounts, moves the due date to a
        /// business day when asked, sets the amount due and the Grupo1 key, and then maps the row
        /// to T. Both temporary tables are dropped at the end, so the method can be called again on
        /// the same instance.
        /// </summary>
        protected List<T> _CarregarDadosPorModelo<T>() where T : class, new()
        {
            // Must come first, because BuscarEncargosPrevistos and MontarSelectRelatorio both read
            // from the temporary table it creates.
            GerarTabelaTemporaria();
            // Returns an ILookup, so an account without encargos yields an empty sequence rather
            // than a missing key.
            var encargosAReceber = BuscarEncargosPrevistos();
            // "Today" is the truncated database date, not the application server clock, unless a
            // test date was set.
            var dataAtual = DataParaTeste ?? new ObterDataHoraBD().Executar(dbContext).Truncar();
            // When the company parameter is "S" in any case, each discount deadline is moved to
            // the next business day before the discount is evaluated.
            var verificarValidadeDesconto = ObterParametroEmpresa("CONSIDERAR_DT_VALIDADE_DESCONTO_CP_PROXIMO_DIAUTIL", dbContext).ToUpper() == "S";
            var sql = MontarSelectRelatorio();
            var objetos = sql.BuscarDados<ObjetoContaPagarCompleto>(dbContext);
            var obterProximoDiaUtil = new ObterProximoDiaUtil();
            var calcularDiasAtraso = new CalcularDiasAtraso();
            var calcularEncargosDescontosPrevistos = new CalcularEncargoDescontoPrevisto();
            var resultado = new List<T>();

            foreach (var objeto in objetos)
            {
                // Chooses the date that charges are measured against. A non-open account uses its
                // payment date, or today if it has none. An open account uses its programming date
                // only when UsarDataProgamacaoParaEncargo is set and that date is after today;
                // otherwise it uses today. For example, an open account programmed five days ahead
                // uses that future date, while one programmed yesterday uses today.
                var dataPagamentoReferencia = (
                    objeto.OidSituacao != (int)Situacoes.RotinaPagamento.Aberto ? (objeto.Pagamento ?? dataAtual) :
                        (UsarDataProgamacaoParaEncargo && objeto.Programacao > dataAtual) ? objeto.Programacao.Value : dataAtual
                );
                DateTime? vencimentoUtil = null;

                // Cancelled accounts skip the calculation, so their DiasAtraso keeps the value
                // read from the query, and no business due date is found for them here.
                if (objeto.OidSituacao != (int)Situacoes.RotinaPagamento.Cancelado)
                {
                    var resultCalcularDiasAtraso = calcularDiasAtraso.Executar(new CalcularDiasAtrasoInput { Vencimento = objeto.Vencimento, Pagamento = dataPagamentoReferencia, FilialOid = objeto.OidFilial }, dbContext).RBang();
                    objeto.DiasAtraso = resultCalcularDiasAtraso.Dias;

                    if (resultCalcularDiasAtraso.VencimentoUtil.PossuiValor())
                        vencimentoUtil = resultCalcularDiasAtraso.VencimentoUtil.Value;
                }

                // These are the same three situations that BuscarEncargosPrevistos filters on in
                // SQL, so a row outside them has no projected encargos to add; AutoFatura accounts
                // are skipped even when they are open.
                if (objeto.OidTipo != Categoria.AutoFatura && objeto.OidSituacao.IsIn((int)Situacoes.RotinaPagamento.Aberto, (int)Situacoes.RotinaPagamento.EmAprovacao, (int)Situacoes.RotinaPagamento.LiberadoParaPrever))
                {
                    var encargos = encargosAReceber[objeto.Oid];

                    // When the late-days step gave no business due date but there are encargos to
                    // project, the next business day is found here so that charges are measured
                    // from it.
                    if (encargos != null && encargos.Count() > 0 && !vencimentoUtil.PossuiValor())
                        vencimentoUtil = obterProximoDiaUtil.Executar(new ObterProximoDiaUtil.Input { Data = objeto.Vencimento, FilialOid = objeto.OidFilial }, dbContext).RBang().DiaUtil;

                    // Each encargo is evaluated separately, with the business due date when known,
                    // else the raw due date, and the reference payment date chosen above.
                    foreach (var encargo in encargos)
                    {
                        // Changes the discount deadline on the encargo record itself, and the
                        // calculator then receives the moved date.
                        if (verificarValidadeDesconto && encargo.IncidenciaDesconto.HasValue)
                            encargo.IncidenciaDesconto = obterProximoDiaUtil.Executar(new ObterProximoDiaUtil.Input { Data = encargo.IncidenciaDesconto.Value, FilialOid = objeto.OidFilial }, dbContext).RBang().DiaUtil;

                        var resultEncargoDescontoPrevisto = calcularEncargosDescontosPrevistos.Executar(new CalcularEncargoDescontoPrevistoInput
                        {
                            OidSuperCategoria = encargo.OidSuperCategoria,
                            ValorBase = encargo.ValorBase,
                            ValorEncargo = encargo.ValorEncargo,
                            OidTratamento = encargo.OidTratamento,
                            IncidenciaDesconto = encargo.IncidenciaDesconto,
                            Vencimento = vencimentoUtil.PossuiValor() ? vencimentoUtil : objeto.Vencimento,
                            Pagamento = dataPagamentoReferencia,
                            OidFilial = encargo.OidFilial
                        }, dbContext).RBang();

                        // The calculated amount is added to the realised totals that the SQL
                        // already put in ValorDescontos and ValorEncargos, so both columns show
                        // realised plus projected amounts.
                        if (resultEncargoDescontoPrevisto.Desconto)
                            objeto.ValorDescontos += resultEncargoDescontoPrevisto.ValorCalculado;
                        else
                            objeto.ValorEncargos += resultEncargoDescontoPrevisto.ValorCalculado;
                    }
                }

                // Runs after the charge loop, so the charges above were computed against the
                // business date even when the raw date is later kept for display.
                if (!MostrarVencimentoSemMoverDiaUtil)
                {
                    if (!vencimentoUtil.HasValue)
                        vencimentoUtil = obterProximoDiaUtil.Executar(new ObterProximoDiaUtil.Input { Data = objeto.Vencimento, FilialOid = objeto.OidFilial }, dbContext).RBang().DiaUtil;

                    if (vencimentoUtil.PossuiValor())
                        objeto.Vencimento = vencimentoUtil.Value;
                }

                // Computes the amount due per situation. With nominal 1000, credits 200, encargos
                // 30 and discounts 10: a paid account gives 1000 + 30 − 10 = 1020, ignoring
                // credits; an account paid in cash gives 1000 and its nominal becomes 0; any other
                // account gives 1000 − 200 + 30 − 10 = 820.
                if (objeto.OidSituacao == (int)Situacoes.RotinaPagamento.Pago)
                {
                    objeto.ValorAPagar = objeto.ValorNominal + objeto.ValorEncargos - objeto.ValorDescontos;

                    if (objeto.OidTipo == Categoria.AutoFatura)
                        objeto.ValorCreditos = decimal.Zero;
                }
                else if (objeto.OidSituacao == (int)Situacoes.RotinaPagamento.PagarEmEspecie)
                {
                    // Moves the nominal into the amount due, so totals summed over ValorNominal
                    // leave out accounts paid in cash.
                    objeto.ValorAPagar = objeto.ValorNominal;
                    objeto.ValorNominal = decimal.Zero;
                }
                else
                    objeto.ValorAPagar = objeto.ValorNominal - objeto.ValorCreditos + objeto.ValorEncargos - objeto.ValorDescontos;

                // Builds the grouping key to match the chosen ordering. Dates are formatted
                // yyyy-MM-dd so that text keys sort by date. Portador keys use the displayed
                // LocalPortador text when bank-credit display is on, and otherwise the portador
                // OID, joined to the next part by "-". FornecedorMaisVencimento joins the supplier
                // OID and the date with no separator. Grupo1 uses the possibly moved Vencimento,
                // while the SQL ordering uses the stored CP.Vencimento.
                if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.Fornecedor)
                    objeto.Grupo1 = objeto.OidFornecedor.ToString();
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.Vencimento)
                    objeto.Grupo1 = objeto.Vencimento.ToString("yyyy-MM-dd");
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.PortadorMaisVencimento)
                    objeto.Grupo1 = (MostrarBancoCreditoContaCorrente ? objeto.LocalPortador.TrimEnd() : objeto.OidPortador.ToString()) + "-" + objeto.Vencimento.ToString("yyyy-MM-dd");
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.FornecedorMaisVencimento)
                    objeto.Grupo1 = objeto.OidFornecedor.ToString() + objeto.Vencimento.ToString("yyyy-MM-dd");
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.PortadorMaisFornecedor)
                    objeto.Grupo1 = (MostrarBancoCreditoContaCorrente ? objeto.LocalPortador.TrimEnd() : objeto.OidPortador.ToString()) + "-" + objeto.OidFornecedor.ToString();
                else
                    objeto.Grupo1 = objeto.OidFornecedor.ToString();

                // Only the display name changes; OidFornecedor and the Grupo1 key already built
                // keep the indeterminate supplier's OID.
                if (objeto.OidFornecedor == Lib.Constantes.ItemIndeterminado && MostrarTpONoLugarDeFornecedorIndeterminado)
                    objeto.Fornecedor = objeto.TpO;

                // The enriched row is converted to the caller's model type T with MapearPara.
                var dadoMapeado = objeto.MapearPara<T>();
                resultado.Add(dadoMapeado);
            }

            // Dropped only after the loop finishes, because the encargos lookup and every row have
            // already been read into memory by then.
            TabelaContaPagarTemp.ExcluirTabela();
            TabelaGerencialTemp.ExcluirTabela();

            return resultado;
        }

        /// <summary>
        /// One projected charge or discount row as read by BuscarEncargosPrevistos; ValorBase is
        /// the account's nominal value minus its accumulated credit.
        /// </summary>
        protected record EncargoContaAPagar
        {
            #region Propriedades

            public int OidContaPagar { get; set; }
            public int OidTipo { get; set; }
            public int OidSuperCategoria { get; set; }
            public int OidTratamento { get; set; }
            public decimal ValorEncargo { get; set; }
            public DateTime? IncidenciaDesconto { get; set; }
            public DateTime? Programacao { get; set; }
            public DateTime? Vencimento { get; set; }
            public int OidFilial { get; set; }
            public decimal ValorBase { get; set; }

            #endregion
        }

        /// <summary>
        /// Reads the encargos of every account in the temporary table, grouped by account OID. When
        /// the situation filter names a situation other than the three open ones, no query runs and
        /// an empty lookup is returned.
        /// </summary>
        private ILookup<int, EncargoContaAPagar> BuscarEncargosPrevistos()
        {
            List<EncargoContaAPagar>? encargosDasContasAPagar = null;

            // Se a situação do contas a pagar for diferente de Aberto, Em Aprovação ou Lib para Prever não tem encargos a serem calculados.
            if (!Situacao.FiltroPreenchido() || Situacao.Valor == (int)Situacoes.RotinaPagamento.Aberto || Situacao.Valor == (int)Situacoes.RotinaPagamento.EmAprovacao || Situacao.Valor == (int)Situacoes.RotinaPagamento.LiberadoParaPrever)
            {
                // Joins encargos to their category and document type through E.RTIPO. The SQL
                // repeats the situation restriction, so even without a situation filter only
                // accounts in the three open situations contribute rows.
                var sqlEncargos = new SqlTextBuilder();
                sqlEncargos.Adicionar(@"SELECT CP.OID OidContaPagar, E.VALOR ValorEncargo, E.INCIDENCIA IncidenciaDesconto, T.RTRATAMENTO OidTratamento,")
                           .Adicionar(@"C.RSUPER OidSuperCategoria, E.RTIPO OidTipo, (CP.VALORNAMOEDA1 - CP.CREDITOACUMULADO) ValorBase, CP.VENCIMENTO Vencimento,")
                           .Adicionar(@"CP.PROGRAMACAO Programacao, CP.RDESTINATARIO OidFilial")
                           .Adicionar("FROM " + TabelaContaPagarTemp.Nome + " TMP")
                           .Adicionar(@" JOIN ENCARGO E ON E.RITEM = TMP.OID")
                           .Adicionar(@" JOIN CATEGORIA C ON C.OID = E.RTIPO")
                           .Adicionar(@" JOIN TIPODEDOCUMENTO T ON T.OID = E.RTIPO")
                           .Adicionar(@" JOIN CONTAAPAGAR_R CP ON CP.OID = TMP.OID")
                           .Adicionar($"WHERE CP.RSITUACAO IN ({(int)Situacoes.RotinaPagamento.Aberto}, {(int)Situacoes.RotinaPagamento.EmAprovacao}, {(int)Situacoes.RotinaPagamento.LiberadoParaPrever})")
                           .Adicionar("ORDER BY CP.OID");

                encargosDasContasAPagar = sqlEncargos.BuscarDados<EncargoContaAPagar>(dbContext);
            }
            else
                encargosDasContasAPagar = new List<EncargoContaAPagar>();

            // ToLookup groups rows by account, keeping query order within each group; the per-row
            // loop indexes it by objeto.Oid.
            return encargosDasContasAPagar.ToLookup(r => r.OidContaPagar);
        }

        /// <summary>
        /// One detail row as returned by MontarSelectRelatorio and then enriched in
        /// _CarregarDadosPorModelo; the derived amount properties read the values that the loop has
        /// already set.
        /// </summary>
        public record ObjetoContaPagarCompleto
        {
            #region Propriedades

            /// <summary>
            /// Joins the trimmed code and series with a slash, for example code "123  " with series
            /// "A" gives "123/A", and a blank series gives "123".
            /// </summary>
            public string NumeroDocumento => Codigo.TrimEnd() + (!string.IsNullOrWhiteSpace(Serie) ? "/" + Serie.TrimEnd() : "");
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public string Filial { get; set; }
            public string CodigoFilial { get; set; }
            public string LocalPortador { get; set; }
            public string DocDeOrigem { get; set; }
            public DateTime? Emissao { get; set; }
            public DateTime? Chegada { get; set; }
            public DateTime Vencimento { get; set; }
            public DateTime? Programacao { get; set; }
            public DateTime? Pagamento { get; set; }
            public decimal ValorNominal { get; set; }
            public decimal ValorCreditos { get; set; }
            public decimal ValorAPagar { get; set; }
            public int DiasAtraso { get; set; }
            public string Situacao { get; set; }
            public string Status { get; set; }
            public string TpO { get; set; }
            public string Bordero { get; set; }
            public string TipoDeDocumento { get; set; }
            public decimal ValorEncargos { get; set; }
            public decimal ValorDescontos { get; set; }
            public string NumeroBancario { get; set; }
            public string SituacaoCartorio { get; set; }
            public DateTime? DataCartorio { get; set; }
            public DateTime? DataAgendamento { get; set; }
            /// <summary>
            /// Open amount excludes charges and discounts: nominal 1000 minus credits 200 gives 800
            /// for Aberto or EmAprovacao, and 0 for any other situation.
            /// </summary>
            public decimal ValorEmAberto => OidSituacao.IsIn((int)Situacoes.RotinaPagamento.Aberto, (int)Situacoes.RotinaPagamento.EmAprovacao) ? (ValorNominal - ValorCreditos) : decimal.Zero;
            public decimal ValorAPagarEmAberto => (OidSituacao == (int)Situacoes.RotinaPagamento.Aberto ? ValorAPagar : decimal.Zero);
            /// <summary>
            /// ValorAVencer and ValorVencido split the same amount due on DiasAtraso: 0 or less
            /// counts as not yet due, above 0 counts as overdue, and both apply only to Aberto and
            /// EmAprovacao.
            /// </summary>
            public decimal ValorAVencer => (DiasAtraso <= 0 && OidSituacao.IsIn((int)Situacoes.RotinaPagamento.Aberto, (int)Situacoes.RotinaPagamento.EmAprovacao) ? ValorAPagar : decimal.Zero);
            public decimal ValorVencido => (DiasAtraso > 0 && OidSituacao.IsIn((int)Situacoes.RotinaPagamento.Aberto, (int)Situacoes.RotinaPagamento.EmAprovacao) ? ValorAPagar : decimal.Zero);
            public decimal ValorPago => (OidSituacao == (int)Situacoes.RotinaPagamento.Pago ? ValorAPagar : decimal.Zero);
            public int OidContaContabil1 { get; set; }
            public int OidContaContabil2 { get; set; }
            public string NomeContaContabil1 { get; set; }
            public string NomeContaContabil2 { get; set; }
            public string ResponsavelAprovacao { get; set; }
            public string FornecedorOrigem { get; set; }
            /// <summary>
            /// Any non-blank approver name marks the row "Aprovado"; the name is filled only when
            /// the approver column is selected.
            /// </summary>
            public string Aprovado => (!string.IsNullOrWhiteSpace(ResponsavelAprovacao) ? "Aprovado" : "");
            public string Grupo1 { get; set; }
            public string Grupo2 { get; set; }
            public string DescricaoQuebra { get; set; }

            #endregion

            #region Propriedades Ocultas

            /// <summary>
            /// Internal ids and codes used by the loop and the grouping keys; they are filled from
            /// the SELECT aliases of the same names.
            /// </summary>
            public int Oid { get; set; }
            public string Codigo { get; set; }
            public string Serie { get; set; }
            public int OidSituacao { get; set; }
            public int CodigoSituacaoPrevisao { get; set; }
            public int CodigoSituacaoCartorio { get; set; }
            public int OidFilial { get; set; }
            public int OidFornecedor { get; set; }
            public int OidTipo { get; set; }
            public int OidTpO { get; set; }
            public int OidPortador { get; set; }

            #endregion
        }

        /// <summary>
        /// Builds the detail query over the temporary table. The base columns and joins are fixed;
        /// optional columns and joins are added for fonte de receita, origin supplier, management
        /// accounts and approver according to flags set in the two initialise methods.
        /// </summary>
        private SqlQueryBuilder MontarSelectRelatorio()
        {
            var sql = new SqlQueryBuilder();

            // With MostrarRazaoSocialFornecedor on, the legal name replaces the name only for
            // people with CID 46 and a non-blank legal name. LocalPortador prefers the
            // BANCOCREDITOCC value written into the temporary table when it is non-blank.
            sql.AddSelect(@"SELECT CP.Oid, CP.Codigo, CP.Serie, CP.Nome Descricao, CP.CodigoInterno, DO.CODIGO DocDeOrigem, CP.Emissao, ", false)
               .AddSelect(@"CP.Chegada, CP.Vencimento, CP.LimiteCartorio AS DataCartorio, CP.ValorNaMoeda1 ValorNominal, CP.CreditoAcumulado ValorCreditos, ", false)
               .AddSelect(@"CP.Pagamento, CP.Programacao, CP.CodigoBarra NumeroBancario, AG.PAGAMENTO AS DataAgendamento,", false)
               .AddSelect(MostrarRazaoSocialFornecedor ? "(CASE WHEN FORN.CID = 46 AND LEN(RTRIM(ISNULL(FORN.RAZAOSOCIAL,''))) > 0 THEN FORN.RAZAOSOCIAL ELSE FORN.NOME END) AS Fornecedor, " : "FORN.NOME AS Fornecedor, ", !MostrarRazaoSocialFornecedor)
               .AddSelect(@"FIL.OID OidFilial, FIL.NOME Filial, FIL.FILIAL CodigoFilial, FORN.OID OidFornecedor, TMP.SITUACAOPREVISAO AS Status, TMP.SituacaoCartorio, ", false)
               .AddSelect(@"CP.RDOCDEORIGEM OidDocDeOrigem, CP.RTIPO OidTipo, CP.SituacaoPrevisao CodigoSituacaoPrevisao, CP.SituacaoProtesto CodigoSituacaoCartorio, CP.RTPO OidTpO, ", false)
               .AddSelect(@"CP.RPORTADOR OidPortador, ", false)
               .AddSelect(@"TPO.NOME TpO, CP.RSITUACAO OidSituacao, SIT.Nome Situacao, CP.RTIPO OidTipo, ISNULL(BO.Nome,'') AS Bordero, ", false)
               .AddSelect(@"TIPO.NOME TipoDeDocumento, ", false)
               .AddSelect((MostrarBancoCreditoContaCorrente ? "(CASE WHEN LEN(RTRIM(ISNULL(TMP.BANCOCREDITOCC,''))) > 0 THEN TMP.BANCOCREDITOCC ELSE ISNULL(PORT.NOME,'') END)" : "ISNULL(PORT.NOME,'')") + " LocalPortador, ", true)
               .AddSelect(@"ISNULL(R.Descontos,0) ValorDescontos, ", false)
               .AddSelect(@"ISNULL(R.Juros,0) ValorEncargos", false);

            // Subquery R sums realised payment amounts per account into Descontos and Juros,
            // limited by the listed act types and category groups. It is joined only for accounts
            // whose RTIPO is not 23669, so those accounts fall back to 0 through ISNULL. AG takes
            // the most recent scheduling, by DATA, that has a payment date.
            sql.AddFrom("FROM " + TabelaContaPagarTemp.Nome + " TMP ", false)
               .AddFrom(@" JOIN CONTAAPAGAR_R CP (NOLOCK) ON CP.OID = TMP.OID ", false)
               .AddFrom(@" LEFT JOIN DOCDEORIGEM_R DO (NOLOCK) ON DO.OID = CP.RDOCDEORIGEM ", false)
               .AddFrom(@" JOIN PESSOA_R FORN (NOLOCK) ON FORN.OID = CP.REMITENTE ", false)
               .AddFrom(@" JOIN FILIALCAD FIL (NOLOCK) ON FIL.OID = CP.RDESTINATARIO ", false)
               .AddFrom(@" JOIN TPO_R TPO (NOLOCK) ON TPO.OID = CP.RTPO ", false)
               .AddFrom(@" JOIN GRUPODEBORDERO GB (NOLOCK) ON GB.OID = CP.RGRUPODEBORDERO ", false)
               .AddFrom(@" LEFT JOIN BORDERO_R BO (NOLOCK) ON BO.OID = GB.RBORDERO AND BO.OID > 7 ", false)
               .AddFrom(@" JOIN ITEM SIT (NOLOCK) ON SIT.OID = CP.RSITUACAO ", false)
               .AddFrom(@" JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CP.RTIPO ", false)
               .AddFrom(@" JOIN ITEM PORT (NOLOCK) ON PORT.OID = CP.RPORTADOR ", false)
               .AddFrom(@" LEFT JOIN (SELECT ACAO.RCONTA, ", false)
               .AddFrom(@"                SUM(CASE WHEN (C.RSUPER = 2337 AND TMP1.RSITUACAO = 2346) THEN P.VALOR ELSE 0 END) Descontos, ", false)
               .AddFrom(@"                SUM(CASE WHEN (C.RSUPER = 2330 AND TMP1.RSITUACAO = 2346) THEN P.VALOR ELSE 0 END) Juros ", false)
               .AddFrom("            FROM " + TabelaContaPagarTemp.Nome + " TMP1 ", false)
               .AddFrom(@"             JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RCONTA = TMP1.OID ", false)
               .AddFrom(@"             JOIN ATOFINANCEIRO ATO (NOLOCK) ON ATO.OID = ACAO.RATOFINANCEIRO ", false)
               .AddFrom(@"             JOIN PAGAMENTO P (NOLOCK) ON P.RACAOFINANCEIRA = ACAO.OID ", false)
               .AddFrom(@"             JOIN CATEGORIA C (NOLOCK) ON C.OID = P.RTIPO ", false)
               .AddFrom(@"            WHERE ATO.RTIPO NOT IN ( 10066, 12674, 28364, 29852, 38032 ) ", false)
               .AddFrom(@"                 AND ATO.RESTORNO = 7 ", false)
               .AddFrom(@"                 AND C.RSUPER IN (2330, 2337, 37619) ", false)
               .AddFrom(@"            GROUP BY ACAO.RCONTA) R ON R.RCONTA = TMP.OID AND CP.RTIPO != 23669 ", false)
               .AddFrom(@" OUTER APPLY (SELECT TOP 1 PAGAMENTO FROM AGENDAMENTO AG1 ", false)
               .AddFrom(@"              WHERE AG1.RITEM = CP.OID AND ISNULL(AG1.PAGAMENTO,0) > 0 ORDER BY AG1.DATA DESC) AG ", false);

            // This compares with the text that _InicializaParametros produced, so the column
            // depends on that method having run.
            if (ParametroMostrarFonteReceita == "Sim")
            {
                sql.AddSelect(", FR.NOME NomeFonteReceita", true);
                sql.AddFrom(" LEFT JOIN FONTERECEITA FR ON FR.ID = CP.TWIDFONTERECEITA ", false);
            }

            if (MostrarFornecedorOrigem)
            {
                sql.AddSelect(", FORIG.NOME FornecedorOrigem", true);
                sql.AddFrom(" LEFT JOIN ITEM FORIG (NOLOCK) ON FORIG.OID = CP.RREPRESENTANTE AND CP.RTIPO = 40380 AND FORIG.OID > 7", false);
            }

            // The GER table exists only under this same condition, because GerarTabelaTemporaria
            // builds it only when contas gerenciais are shown or PlanoGerencial1 is filled.
            if (MostrarContasGerenciais || PlanoGerencial1.FiltroPreenchido())
            {
                if (MostrarContasGerenciais)
                    sql.AddSelect(", ", true).AddSelect("GER.OidContaContabil1, GER.OidContaContabil2, GER.NomeContaContabil1, GER.NomeContaContabil2", false);

                // An inner join when PlanoGerencial1 is filled drops accounts without a management
                // allocation, and a left join keeps them with null account columns. An account
                // allocated to several management accounts appears once for each of them.
                sql.AddFrom((PlanoGerencial1.FiltroPreenchido() ? " JOIN" : " LEFT JOIN") + " " + TabelaGerencialTemp.Nome + " GER ON GER.OID = CP.OID", false);
            }

            // The creator of an act of type 20669 on the account (RA2) is preferred, and the
            // approver found from its origin document's allocation (RA1) is the fallback.
            if (ParametroMostrarAprovador == "Sim")
            {
                sql.AddSelect(", ", true).AddSelect("(CASE WHEN LEN(RTRIM(ISNULL(RA2.Aprovador,''))) > 0 THEN RA2.Aprovador ELSE ISNULL(RA1.Aprovador,'') END) AS ResponsavelAprovacao", false);
                sql.AddFrom(" OUTER APPLY (SELECT TOP 1 USU.NOME Aprovador", false)
                   .AddFrom("              FROM MOVIMENTOGERENCIAL_R MG (NOLOCK)", false)
                   .AddFrom("               JOIN FATOGERENCIAL FG (NOLOCK) ON MG.OID = FG.RMOVIMENTOGERENCIAL", false)
                   .AddFrom("               JOIN FILTRODERATEIO FR (NOLOCK) ON FG.OID = FR.RFATOGERENCIAL", false)
                   .AddFrom("               JOIN ADITIVO ADIT (NOLOCK) ON ADIT.RITEM = FR.RCONTACONTABIL AND ADIT.RDEFINICAO = 37537 AND NVALOR > 7", false)
                   .AddFrom("               JOIN USUARIO_R USU (NOLOCK) ON USU.OID = ADIT.NVALOR", false)
                   .AddFrom("              WHERE CP.RDOCDEORIGEM > 9 AND MG.RORIGEM = CP.RDOCDEORIGEM) RA1", false)
                   .AddFrom(" OUTER APPLY (SELECT TOP 1 USU.NOME Aprovador", false)
                   .AddFrom("              FROM ATOFINANCEIRO_R ATO (NOLOCK)", false)
                   .AddFrom("               JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RATOFINANCEIRO = ATO.OID ", false)
                   .AddFrom("               JOIN USUARIO_R USU (NOLOCK) ON USU.OID = ATO.CRIADOPOR ", false)
                   .AddFrom("              WHERE ACAO.RCONTA = TMP.OID AND ATO.RTIPO = 20669) RA2", false);
            }

            // With false, MontarClausulaWhere adds no condition, so this query is restricted only
            // through its join to the already filtered temporary table.
            MontarClausulaWhere(sql, false);
            sql.AddOrderBy("ORDER BY " + MontarClausulaOrderBy(), false);

            return sql;
        }

        /// <summary>
        /// Adds every filter condition, but only when gerandoTemporaria is true, so the conditions
        /// are applied once, while the temporary table is created. The two local functions expand
        /// the previsão and cartório options into lists of stored codes.
        /// </summary>
        private void MontarClausulaWhere(SqlQueryBuilder sql, bool gerandoTemporaria)
        {
            Func<int[]> obterSituacoesPrevisao = () =>
            {
                switch (SituacaoPrevisao)
                {
                    case OpcoesSituacaoPrevisao.TodosMenosConsolidado:
                        return new[] { (int)SituacoesPrevisao.Previsto, (int)SituacoesPrevisao.Confirmado, (int)SituacoesPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.Previsto:
                        return new[] { (int)SituacoesPrevisao.Previsto };
                    case OpcoesSituacaoPrevisao.Confirmado:
                        return new[] { (int)SituacoesPrevisao.Confirmado };
                    case OpcoesSituacaoPrevisao.Liberado:
                        return new[] { (int)SituacoesPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.PrevistoMaisConfirmado:
                        return new[] { (int)SituacoesPrevisao.Previsto, (int)SituacoesPrevisao.Confirmado };
                    case OpcoesSituacaoPrevisao.ConfirmadoMaisLiberado:
                        return new[] { (int)SituacoesPrevisao.Confirmado, (int)SituacoesPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.ConfirmadoMaisConsolidado:
                        return new[] { (int)SituacoesPrevisao.Confirmado, (int)SituacoesPrevisao.Consolidado };
                    case OpcoesSituacaoPrevisao.Consolidado:
                        return new[] { (int)SituacoesPrevisao.Consolidado };
                    default:
                        return Array.Empty<int>();
                }
            };

            // Maps each cartório option to SITUACAOPROTESTO codes; NaoSeAplica and any unlisted
            // value give an empty array, which is passed to AddWhereCondicaoIn as is.
            Func<int[]> obterSituacoesCartorios = () =>
            {
                switch (SituacaoCartorio)
                {
                    case OpcoesSituacaoCartorio.Todos:
                        return new[] { (int)SituacoesCartorio.Cartorio, (int)SituacoesCartorio.Protesto, (int)SituacoesCartorio.Juizo };
                    case OpcoesSituacaoCartorio.Cartorio:
                        return new[] { (int)SituacoesCartorio.Cartorio };
                    case OpcoesSituacaoCartorio.Protesto:
                        return new[] { (int)SituacoesCartorio.Protesto };
                    case OpcoesSituacaoCartorio.Juizo:
                        return new[] { (int)SituacoesCartorio.Juizo };
                    case OpcoesSituacaoCartorio.ProtestoECartorio:
                        return new[] { (int)SituacoesCartorio.Protesto, (int)SituacoesCartorio.Cartorio };
                    case OpcoesSituacaoCartorio.CartorioEJuizo:
                        return new[] { (int)SituacoesCartorio.Cartorio, (int)SituacoesCartorio.Juizo };
                    case OpcoesSituacaoCartorio.ProtestoEJuizo:
                        return new[] { (int)SituacoesCartorio.Protesto, (int)SituacoesCartorio.Juizo };
                    default:
                        return Array.Empty<int>();
                }
            };

            // Period, list and OID filters go through AddWhereCondicao, which receives the typed
            // filter itself; EXISTS subqueries are written by hand only where a related table must
            // be checked.
            if (gerandoTemporaria)
            {
                sql.AddWhereCondicao("CP.CHEGADA", PeriodoChegada);
                sql.AddWhereCondicao("CP.VENCIMENTO", PeriodoVencimento);
                sql.AddWhereCondicao("CP.PROGRAMACAO", PeriodoProgramacao);
                sql.AddWhereCondicao("CP.LIMITECARTORIO", PeriodoCartorio);

                // The consolidation period is matched against the date of a related financial act
                // of type 2439 with RESTORNO at most 7, not against a column of the account.
                if (PeriodoConsolidacao.FiltroPreenchido())
                {
                    sql.AddWhereAnd(@"EXISTS(SELECT 1 FROM ACAOFINANCEIRA A1 (NOLOCK) JOIN ATOFINANCEIRO_R A2 (NOLOCK) ON A2.OID = A1.RATOFINANCEIRO ", false)
                       .AddWhere(@"           WHERE A1.RCONTA = CP.OID AND A2.RTIPO = 2439 AND A2.RESTORNO <= 7 ", false)
                       .AddWhereCondicao("A2.DATA", PeriodoConsolidacao, true)
                       .AddWhere(")", true);
                }

                if (PeriodoPagamentoAgendamento.FiltroPreenchido())
                    sql.AddWhereAnd(@"EXISTS(SELECT 1 FROM AGENDAMENTO AG (NOLOCK) WHERE AG.RITEM = CP.OID ", false).AddWhereCondicao("AG.PAGAMENTO", PeriodoPagamentoAgendamento, true).AddWhere(")", true);

                sql.AddWhereCondicao("CP.REMITENTE", ListaEmitentes);

                // A supplier passes when any of its classifications falls in the chosen list.
                if (ListaClassificacoesFornecedores.FiltroPreenchido())
                    sql.AddWhereAnd("EXISTS(SELECT 1 FROM CLASSIFICACAO CL WHERE CL.RITEM = CP.REMITENTE AND " + ListaClassificacoesFornecedores.ToSqlWhere("CL.RCATEGORIA") + ")");

                // With cost-centre approval required, "Sim" also accepts unauthorised accounts
                // whose TpO lacks the interference entry 37536 = 'S', and "Não" also accepts
                // authorised accounts whose TpO has it; without that setting only the AUTORIZADO
                // column is checked, with null counted as 0.
                if (ContasAutorizadas == OpcoesContasAutorizadas.Sim)
                {
                    if (ExigeAutorizacaoPagamentoPorCentroCusto)
                        sql.AddWhereAnd(@"(CP.AUTORIZADO = 1 OR NOT EXISTS(SELECT 1 FROM TPOINTERFERENCIA TI WHERE TI.RTPO = CP.RTPO AND TI.RTPOINTEGRACAO = 37536 AND TI.VALOR = 'S')) ", false);
                    else
                        sql.AddWhereAnd("CP.AUTORIZADO = 1", false);
                }
                else if (ContasAutorizadas == OpcoesContasAutorizadas.Nao)
                {
                    if (ExigeAutorizacaoPagamentoPorCentroCusto)
                        sql.AddWhereAnd(@"(ISNULL(CP.AUTORIZADO,0) = 0 OR EXISTS(SELECT 1 FROM TPOINTERFERENCIA TI WHERE TI.RTPO = CP.RTPO AND TI.RTPOINTEGRACAO = 37536 AND TI.VALOR = 'S')) ", false);
                    else
                        sql.AddWhereAnd("ISNULL(CP.AUTORIZADO,0) = 0", false);
                }

                sql.AddWhereCondicao("CP.RDESTINATARIO", ListaFiliais);
                sql.AddWhereCondicao("CP.RPORTADOR", LocalPortador);
                sql.AddWhereCondicao("CP.RTIPODEVENCIMENTO", TipoDeVencimento);
                sql.AddWhereCondicao("CP.RFORMADEPAGAR", FormaDePagamento);
                sql.AddWhereCondicao("CP.RSITUACAO", Situacao);
                sql.AddWhereCondicao("CP.RTPO", ListaTpOs);
                sql.AddWhereCondicao("CP.TWIDFONTERECEITA", ListaFontesReceita);
                sql.AddWhereCondicao("CP.CRIADOPOR", CriadoPor);

                // Ambos adds nothing. The other two options split on the RGRUPODEBORDERO value,
                // with 7 itself counting as outside a bordero.
                if (ContidoBordero == OpcoesContidoBordero.EmBordero)
                    sql.AddWhereAnd("CP.RGRUPODEBORDERO > 7", false);
                else if (ContidoBordero == OpcoesContidoBordero.SemBordero)
                    sql.AddWhereAnd("CP.RGRUPODEBORDERO <= 7", false);

                sql.AddWhereCondicao("GB.RBORDERO", ListaBorderos);

                // An empty list gives SITUACAOPREVISAO > 0, which also excludes the negative
                // pending codes and 0.
                var situacoesPrevisao = obterSituacoesPrevisao();
                if (situacoesPrevisao.Length != 0)
                    sql.AddWhereCondicaoIn("CP.SITUACAOPREVISAO", situacoesPrevisao);
                else
                    sql.AddWhereAnd("CP.SITUACAOPREVISAO > 0", false);

                // Added even when the list is empty, so the result for NaoSeAplica depends on how
                // AddWhereCondicaoIn treats an empty array.
                var situacoesCartorio = obterSituacoesCartorios();
                sql.AddWhereCondicaoIn("CP.SITUACAOPROTESTO", situacoesCartorio);

                // The file name goes in as a SQL parameter and is matched with LIKE, so any
                // wildcard characters in the value act as a pattern.
                if (ArquivoAgendamento.FiltroPreenchido())
                {
                    sql.ParametrosSql.Add("@ArquivoAgendamento", ArquivoAgendamento.ToString());
                    sql.AddWhereAnd("EXISTS(SELECT 1 FROM AGENDAMENTO AG (NOLOCK) WHERE AG.RITEM = CP.OID AND AG.ARQUIVO LIKE @ArquivoAgendamento) ", false);
                }
            }
        }

        /// <summary>
        /// Returns the ORDER BY list for the chosen ordering, always ending with the supplier name
        /// and OID. For example, PortadorMaisVencimento gives "LocalPortador, CP.RPORTADOR,
        /// CP.Vencimento, Fornecedor, OidFornecedor". When management accounts are shown, their
        /// names and OIDs come first so the rows cluster by account.
        /// </summary>
        private string MontarClausulaOrderBy()
        {
            string ordenacao = "";

            if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.Fornecedor)
                ordenacao = "Fornecedor, OidFornecedor";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.Vencimento)
                ordenacao = "CP.Vencimento, Fornecedor, OidFornecedor";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.PortadorMaisVencimento)
                ordenacao = "LocalPortador, CP.RPORTADOR, CP.Vencimento, Fornecedor, OidFornecedor";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.PortadorMaisFornecedor)
                ordenacao = "LocalPortador, CP.RPORTADOR, Fornecedor, OidFornecedor";
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaPagar.FornecedorMaisVencimento)
                ordenacao = "Fornecedor, OidFornecedor, CP.Vencimento";
            else
                ordenacao = "Fornecedor, OidFornecedor";

            // These GER columns are valid only because MontarSelectRelatorio joins GER whenever
            // MostrarContasGerenciais is set.
            if (MostrarContasGerenciais)
                ordenacao = "GER.NomeContaContabil1, GER.OidContaContabil1, GER.NomeContaContabil2, GER.OidContaContabil2, " + ordenacao;

            return ordenacao;
        }

        /// <summary>
        /// Builds the SELECT that fills TabelaGerencialTemp from the account temporary table. It
        /// returns distinct account OIDs, plus account columns when management accounts are shown.
        /// It has two shapes, for one plan or for a pair of plans.
        /// </summary>
        private SqlTextBuilder MontarSelectMovimentosGerenciais()
        {
            var sql = new SqlTextBuilder();

            // With a second plan, the allocation table is joined twice on the same management
            // fact, so each row pairs an account from plan 1 with an account from plan 2; a fact
            // with two allocations gives up to four pairs before filtering.
            if (PlanoGerencial2.FiltroPreenchido())
            {
                if (MostrarContasGerenciais)
                    sql.Adicionar("SELECT DISTINCT CP.OID, FR.RCONTACONTABIL AS OIDCONTACONTABIL1, C1.NOME AS NOMECONTACONTABIL1, ")
                       .Adicionar("FR2.RCONTACONTABIL AS OIDCONTACONTABIL2, C2.NOME AS NOMECONTACONTABIL2");
                else
                    sql.Adicionar("SELECT DISTINCT CP.OID");

                // Reads OID and RDOCDEORIGEM from the account temporary table, so
                // GerarTabelaTemporaria must select both columns. Movements linked to either the
                // account or its origin document are included.
                sql.Adicionar("FROM " + TabelaContaPagarTemp.Nome + " CP (NOLOCK)")
                   .Adicionar(" JOIN MOVIMENTOGERENCIAL_R MOV (NOLOCK) ON MOV.RORIGEM IN (CP.OID, CP.RDOCDEORIGEM) AND MOV.RORIGEM > 7 ")
                   .Adicionar(" JOIN FATOGERENCIAL FG (NOLOCK) ON MOV.OID = FG.RMOVIMENTOGERENCIAL ")
                   .Adicionar(" JOIN FILTRODERATEIO FR (NOLOCK) ON FR.RFATOGERENCIAL = FG.OID ")
                   .Adicionar(" JOIN FILTRODERATEIO FR2 (NOLOCK) ON FR2.RFATOGERENCIAL = FG.OID ")
                   .Adicionar(" JOIN CONTACONTABIL_R C1 (NOLOCK) ON C1.OID = FR.RCONTACONTABIL ")
                   .Adicionar(" JOIN CONTACONTABIL_R C2 (NOLOCK) ON C2.OID = FR2.RCONTACONTABIL ")
                   .Adicionar("WHERE 1=1");
            }
            else
            {
                // With one plan, the second account columns are filled with 0 and an empty string,
                // so the table keeps the same columns that MontarSelectRelatorio reads from GER.
                if (MostrarContasGerenciais)
                    sql.Adicionar("SELECT DISTINCT CP.OID, RATEIO.RCONTACONTABIL AS OIDCONTACONTABIL1, CONTAB.NOME AS NOMECONTACONTABIL1, ")
                       .Adicionar("0 AS OIDCONTACONTABIL2, '' AS NOMECONTACONTABIL2");
                else
                    sql.Adicionar("SELECT DISTINCT CP.OID");

                sql.Adicionar("FROM " + TabelaContaPagarTemp.Nome + " CP (NOLOCK)")
                   .Adicionar(" JOIN MOVIMENTOGERENCIAL MOV (NOLOCK) ON MOV.RORIGEM IN (CP.OID, CP.RDOCDEORIGEM) AND MOV.RORIGEM > 7 ")
                   .Adicionar(" JOIN FATOGERENCIAL FATO (NOLOCK) ON FATO.RMOVIMENTOGERENCIAL = MOV.OID")
                   .Adicionar(" JOIN FILTRODERATEIO RATEIO (NOLOCK) ON RATEIO.RFATOGERENCIAL = FATO.OID ")
                   .Adicionar(" JOIN CONTACONTABIL_R CONTAB (NOLOCK) ON CONTAB.OID = RATEIO.RCONTACONTABIL")
                   .Adicionar("WHERE 1=1");
            }

            // "WHERE 1=1" lets every following condition start with AND. The plan filters narrow
            // C1 and C2 to their plans, and the hierarchy range narrows plan 1 between the initial
            // and final accounts.
            if (PlanoGerencial2.FiltroPreenchido())
            {
                sql.AdicionarAndCondicao("C1.RPLANODECONTAS", PlanoGerencial1);
                sql.AdicionarAndCondicao("C2.RPLANODECONTAS", PlanoGerencial2);
                sql.AdicionarAndCondicaoFaixaHierarquia("C1.HIERARQUIAMASCARA", ContaInicialPlanoGerencial1.ObterHierarquiaContaContabil(dbContext), ContaFinalPlanoGerencial1.ObterHierarquiaContaContabil(dbContext));
            }
            else
            {
                // The plan OID goes in as a parameter and matches either the account's plan or the
                // allocation's plan.
                sql.ParametrosSql.Add("@OidPlanoGerencial1", PlanoGerencial1.Valor);
                sql.Adicionar(" AND (CONTAB.RPLANODECONTAS = @OidPlanoGerencial1 OR RATEIO.RPLANODECONTAS = @OidPlanoGerencial1)");
                sql.AdicionarAndCondicaoFaixaHierarquia("CONTAB.HIERARQUIAMASCARA", ContaInicialPlanoGerencial1.ObterHierarquiaContaContabil(dbContext), ContaFinalPlanoGerencial1.ObterHierarquiaContaContabil(dbContext));
            }

            return sql;
        }

        /// <summary>
        /// Creates TabelaContaPagarTemp with every filter applied, translating the previsão and
        /// cartório codes into descriptions through inline VALUES tables; a code not listed there
        /// gives NULL. Afterwards, when a management plan is filtered, it builds the management
        /// table and removes accounts that have no matching allocation.
        /// </summary>
        private void GerarTabelaTemporaria()
        {
            var sqlTemp = new SqlQueryBuilder();

            // The selected columns are the ones later queries read from TMP: OID, origin document,
            // supplier, situation, the two descriptions and BANCOCREDITOCC.
            sqlTemp.AddSelect(@"SELECT CP.OID, CP.RDOCDEORIGEM, CP.REMITENTE, CP.RSITUACAO, ", false)
                   .AddSelect(@"SP.DESCRICAO AS SituacaoPrevisao, SC.DESCRICAO AS SituacaoCartorio", false);

            sqlTemp.AddFrom("FROM CONTAAPAGAR_R CP (NOLOCK)", false)
               .AddFrom(@" LEFT JOIN (VALUES ", false)
               .AddFrom(@"        (1, 'Previsto'), ", false)
               .AddFrom(@"        (2, 'Consolidado'), ", false)
               .AddFrom(@"        (3, 'Confirmado'), ", false)
               .AddFrom(@"        (4, 'Liberado'), ", false)
               .AddFrom(@"        (-1, 'Pendente Previsto'), ", false)
               .AddFrom(@"        (-3, 'Pendente Confirmado') ", false)
               .AddFrom(@"      ) AS SP(Codigo, Descricao) ON SP.CODIGO = CP.SITUACAOPREVISAO ", false)
               .AddFrom(@" LEFT JOIN (VALUES ", false)
               .AddFrom(@"        (0, ''), ", false)
               .AddFrom(@"        (1, 'Cartório'), ", false)
               .AddFrom(@"        (2, 'Protesto'), ", false)
               .AddFrom(@"        (3, 'Juízo') ", false)
               .AddFrom(@"      ) AS SC(Codigo, Descricao) ON SC.CODIGO = CP.SITUACAOPROTESTO ", false);

            // The WHERE clause's GB.RBORDERO condition needs the GB alias, which is joined only
            // when the bordero list is filled; both are inner joins, so accounts without a bordero
            // group drop out.
            if (ListaBorderos.FiltroPreenchido())
            {
                sqlTemp.AddFrom(@" JOIN GRUPODEBORDERO GB (NOLOCK) ON GB.OID = CP.RGRUPODEBORDERO ", false);
                sqlTemp.AddFrom(@" JOIN BORDERO_R BO (NOLOCK) ON BO.OID = GB.RBORDERO ", false);
            }

            // The BANCOCREDITOCC column is always created, as an empty string when not shown, so
            // the table has the same columns either way; the value comes from supplier aditivo
            // 16983 when the supplier OID is above 7.
            if (MostrarBancoCreditoContaCorrente)
            {
                sqlTemp.AddSelect(", ISNULL(B.SVALOR,'') AS BANCOCREDITOCC", true)
                       .AddFrom(@" OUTER APPLY (SELECT TOP 1 A.SVALOR FROM ADITIVO A (NOLOCK)", false)
                       .AddFrom(@"              WHERE CP.REMITENTE > 7 AND A.RITEM = CP.REMITENTE AND A.RDEFINICAO = 16983 ) B", false);
            }
            else
                sqlTemp.AddSelect(", CAST('' AS VARCHAR(20)) AS BANCOCREDITOCC", true);

            // Called with true, so every filter is applied here, once.
            MontarClausulaWhere(sqlTemp, true);

            // Creates the table from the SELECT text and its SQL parameters, including
            // @ArquivoAgendamento when that filter is filled.
            TabelaContaPagarTemp.CriarTabelaViaSelect("RelContaPagar", sqlTemp.Texto, dbContext, sqlTemp.ParametrosSql);

            // The management table must be built from the full account table before the DELETE
            // trims it.
            if (MostrarContasGerenciais || PlanoGerencial1.FiltroPreenchido())
            {
                BuscarMovimentosGerenciais();
                // With PlanoGerencial1 filled, only accounts present in the management table stay,
                // so encargos and detail rows are read only for those accounts.
                if (PlanoGerencial1.FiltroPreenchido())
                    ExecutarSQL.Executar(dbContext, $"DELETE FROM {TabelaContaPagarTemp.Nome} WHERE OID NOT IN (SELECT DISTINCT OID FROM {TabelaGerencialTemp.Nome})", null);
            }
        }

        private void BuscarMovimentosGerenciais()
        {
            var sql = MontarSelectMovimentosGerenciais();
            TabelaGerencialTemp.CriarTabelaViaSelect("RelContaPagar2", sql.Texto, dbContext, sql.ParametrosSql);
        }

        #endregion

        #region Métodos protected

        /// <summary>
        /// Reads a named parameter for ParametrosImutaveis.OidEmpresa and returns its Valor; RBang
        /// is applied to the result before reading Valor.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = nomeInterno, OidItem = ParametrosImutaveis.OidEmpresa }, dbContext, true).RBang().Valor;
        }

        /// <summary>
        /// Builds the same ObterParametroInput as ObterParametroEmpresa, keyed on
        /// ParametrosImutaveis.OidEmpresa, so both return the same value for the same name.
        /// </summary>
        protected string ObterParametroGeral(string nomeInterno, EnterpriseDBContext dbContext)
        {
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = nomeInterno, OidItem = ParametrosImutaveis.OidEmpresa }, dbContext, true).RBang().Valor;
        }

        #endregion

        #region Métodos public

        /// <summary>
        /// Sets DataParaTeste, which _CarregarDadosPorModelo uses as "today" in place of the
        /// database clock when calculating late days and charges.
        /// </summary>
        public void DefinirDataParaTeste(DateTime data) => DataParaTeste = data;

        #endregion

        /// <summary>
        /// Lists the OrdenacaoRelatorioContaPagar members as the ordering choices offered to the
        /// client.
        /// </summary>
        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioContaPagar>();
        }

        /// <summary>
        /// Lists the choices for each enum-backed filter, keyed by the dataset property names; the
        /// model list is filtered by Id.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            var opcoesModeloRelatorio = _ConverterEnumParaListaOpcaoFiltro<OpcoesModeloRelatorio>();
            // Keeps ids up to 2, which currently are Analitico (1) and Sintetico (2), so the
            // filter matters only if a larger id is added to the enum.
            opcoesModeloRelatorio = opcoesModeloRelatorio.Where(x => x.Id <= 2).ToList();

            var opcoes = new List<OpcoesFiltroDatasetOutput>
            {
                new() { NomeFiltro = nameof(SituacaoPrevisao), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoPrevisao>() } ,
                new() { NomeFiltro = nameof(SituacaoCartorio), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoCartorio>() },
                new() { NomeFiltro = nameof(ContasAutorizadas), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesContasAutorizadas>() },
                new() { NomeFiltro = nameof(ContidoBordero), Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesContidoBordero>() },
                new() { NomeFiltro = nameof(ModeloRelatorio), Opcoes = opcoesModeloRelatorio },
            };

            return opcoes;
        }
    }
}
