/*
 * Builds the rows of an accounts-receivable report from a filter object in four stages.
 * _ExecutarValidacoes checks the raw filters, _InicializaFiltros turns them into typed filter
 * properties, and _InicializaParametros renders those properties as display strings.
 * _CarregarDadosPorModelo then fills a temporary table with the OIDs of matching accounts,
 * optionally trims it by client movement and by managerial plan, loads previewed charges, runs the
 * main select against that table, and computes days late, charges and amounts in memory before
 * mapping each row to the caller's type. The typed filter properties and the two temporary tables
 * are the state these steps share: loading reads values that _InicializaFiltros sets, and the main
 * select reads ParametroMostrarFonteReceita, which only _InicializaParametros assigns, so both
 * must run before loading.
 */
using System;
using System.Collections.Generic;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Financeiro;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Utils.Mapper;
using Enterprise.Validacoes;
using Enterprise.Oids;
using System.ComponentModel;
using System.Text.Json;
using GalraRo.Core;
using System.Globalization;
using System.Linq;
using Enterprise.UseCases.Pessoa;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.TipoDocumento;
using Enterprise.UseCases.Boleto;

namespace Enterprise.Datasets.ContaReceber
{
    using Enterprise.ProjetoWeb.Core;

    /// <summary>
    /// Derived datasets get their rows through the protected _CarregarDadosPorModelo&lt;T&gt;,
    /// which maps every computed ObjetoContaReceberCompleto onto T; the enums nested here double as
    /// the option lists that _ObterOpcoesFiltros and _ObterOpcoesOrdenacao expose.
    /// </summary>
    public abstract class ContaReceberDataSetBase : Dataset<ContaReceberDataSetBase>
    {
        /// <summary>
        /// Validation accepts 0 or any defined value, and _InicializaFiltros turns 0 into Cliente.
        /// Each value selects both the Grupo1 key built in the load loop and the ORDER BY list from
        /// MontarClausulaOrderBy.
        /// </summary>
        public enum OrdenacaoRelatorioContaReceber
        {
            [Description("Cliente")]
            Cliente = 1,
            [Description("Vencimento")]
            Vencimento = 2,
            [Description("Portador")]
            Portador = 3,
            [Description("Emissão")]
            Emissao = 4,
            [Description("Vencimento + TpO")]
            VencimentoMaisTpO = 5,
            [Description("Filial + Cliente")]
            FilialMaisCliente = 6,
            [Description("Valor Documento")]
            ValorDocumento = 7,
        }

        /// <summary>
        /// Validation requires a defined value above 0, but _ObterOpcoesFiltros only offers Ids up
        /// to 2. Several values switch on extra work: SimpComGerencial adds managerial columns and
        /// sorting, ChequeTerceiros adds cheque columns, ComMovimento adds the Movimento column,
        /// and the Sintetico2/Simplificado2/Sintetico3 models are the only ones where the days-late
        /// option can be turned on.
        /// </summary>
        public enum OpcoesModeloRelatorio
        {
            [Description("Analítico")]
            Analitico = 1,
            [Description("Sintético")]
            Sintetico = 2,
            [Description("Simplificado")]
            Simplificado = 3,
            [Description("Sintético 2")]
            Sintetico2 = 4,
            [Description("Simplificado 2")]
            Simplificado2 = 5,
            [Description("Simplificado c/ Gerencial")]
            SimpComGerencial = 6,
            [Description("Sintético 3")]
            Sintetico3 = 7,
            [Description("Cheque de Terceiros")]
            ChequeTerceiros = 8,
            [Description("Com Movimento")]
            ComMovimento = 9,
        }

        /// <summary>
        /// Values 1 to 4 match the codes stored in CR.SITUACAOPREVISAO and are looked up directly.
        /// Values 10 to 13 are combinations that obterCondicoesSitPrevizao in MontarClausulaWhere
        /// expands into lists of those codes.
        /// </summary>
        public enum OpcoesSituacaoPrevisao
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
            /// <summary>
            /// There is no case for this value in obterCondicoesSitPrevizao. It falls to the
            /// default empty array, so the WHERE clause becomes CR.SITUACAOPREVISAO &gt; 0, which
            /// keeps codes 1 to 4 and leaves out the negative pending codes labelled in the
            /// temporary-table join.
            /// </summary>
            [Description("Todos")]
            Todos = 7
        }

        /// <summary>
        /// Values 1 to 3 match the codes of CR.SITUACAOPROTESTO that the SC value list labels.
        /// Combined values are expanded by obterCondicoesSitCartorio. NaoSeAplica has no case there
        /// and yields an empty array, and it is also the fallback when the incoming id is not
        /// recognised.
        /// </summary>
        public enum OpcoesSituacaoCartorio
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
            Todos = 13,

        }

        /// <summary>
        /// Parsed from the filter's one-letter string through the StringValue codes. Emitidos
        /// filters CR.STATUSEMISSAO = 1, NaoEmitidos filters 0, and Ambos adds no condition.
        /// </summary>
        public enum OpcoesStatusEmissao
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("E", "Emitidos")]
            Emitidos,
            [StringValue("N", "Não emitidos")]
            NaoEmitidos
        }

        /// <summary>
        /// Sim requires CR.AUTORIZADO = 1. Nao uses ISNULL(CR.AUTORIZADO,0) = 0, so accounts with a
        /// null flag count as not authorised. Ambos adds no condition.
        /// </summary>
        public enum OpcoesContasAutorizadas
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("S", "Sim")]
            Sim,
            [StringValue("N", "Não")]
            Nao,
        }

        /// <summary>
        /// ComRegistro keeps clients found in the ADITIVO subquery, SemRegistro keeps those not
        /// found (NOT IN), and Ambos adds no condition.
        /// </summary>
        public enum OpcoesRegistroSPC
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("C", "Com Registro")]
            ComRegistro,
            [StringValue("S", "Sem Registro")]
            SemRegistro,
        }

        /// <summary>
        /// NaoSeAplica has the implicit value 0, which is the default of the PreenchimentoCheque
        /// property. Any other value adds a LEFT JOIN to CONTAARECEBERCHEQUE in both queries and a
        /// completeness condition in MontarClausulaWhere.
        /// </summary>
        public enum OpcoesPreenchimentoCheque
        {
            [StringValue("N", "Não se aplica")]
            NaoSeAplica,
            [StringValue("I", "Cheques com dados incompletos")]
            Incompleto = 2,
            [StringValue("P", "Cheques com todos os dados preenchidos")]
            Preenchido = 3
        }

        // Filtros
        public FiltroIn<int[]> ListaFiliais { get; set; }
        /// <summary>
        /// Like the other FiltroIn lists, this receives dbContext from _InicializaFiltros and is
        /// rendered into SQL by AddWhereCondicao or ToSqlWhere.
        /// </summary>
        public FiltroIn<int[]> ListaVendedores { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<int[]> ListaTpOs { get; set; }
        /// <summary>
        /// The period filters are only applied while the temporary table is built, because
        /// MontarClausulaWhere adds conditions only when gerandoTemporaria is true.
        /// </summary>
        public FiltroPeriodo PeriodoVencimento { get; set; }
        public FiltroPeriodo PeriodoEmissao { get; set; }
        public FiltroPeriodo PeriodoBordero { get; set; }
        public FiltroPeriodo PeriodoConsolidacao { get; set; }
        public FiltroPeriodo PeriodoProgramacao { get; set; }
        public FiltroOID LocalPortador { get; set; }
        /// <summary>
        /// When this filter is set to anything other than SituacaoReceber.ABERTO,
        /// BuscarEncargosPrevistos skips its query and no previewed charges are computed.
        /// </summary>
        public FiltroOID Situacao { get; set; }
        public OpcoesSituacaoCartorio SituacaoCartorio { get; set; }
        public FiltroPeriodo PeriodoCartorio { get; set; }
        public FiltroOID TipoDeCobranca { get; set; }
        public FiltroIn<int[]> ListaTiposDeDocumento { get; set; }
        public FiltroIn<int[]> ListaClassificacoesClientes { get; set; }
        public FiltroOID TipoDeVencimento { get; set; }
        public FiltroOID FormaDePagamento { get; set; }
        public OpcoesSituacaoPrevisao SituacaoPrevisao { get; set; }
        public FiltroIn<int[]> ListaBorderos { get; set; }
        public FiltroOID VendedorRelacionadoCliente { get; set; }
        /// <summary>
        /// Both movement bounds are compared with the per-client sum of VALORNAMOEDA1 over the rows
        /// already in the temporary table, not with individual accounts.
        /// </summary>
        public FiltroMaiorOuIgual<decimal?> MovimentacaoMinimaCliente { get; set; }
        public FiltroMenorOuIgual<decimal?> MovimentacaoMaximaCliente { get; set; }
        public OpcoesContasAutorizadas ContasAutorizadas { get; set; }
        public bool MostrarFoneCliente { get; set; }
        public bool MostrarDiasEmAtraso { get; set; }
        public bool MostrarDataProgramacao { get; set; }
        public bool MostrarAcompanhamento { get; set; }
        public bool MostrarAutorizanteCrediario { get; set; }
        public bool MostrarSomenteValorNominal { get; set; }
        public bool AgruparPorVendedor { get; set; }
        public bool QuebrarPorVendedor { get; set; }
        public bool MostrarVendedor { get; set; }
        public bool QuebrarPorCliente { get; set; }
        public OpcoesRegistroSPC ClienteRegistroSPC { get; set; }
        public OpcoesPreenchimentoCheque PreenchimentoCheque { get; set; }
        public OpcoesStatusEmissao StatusEmissao { get; set; }
        public bool UsarDataProgamacaoParaEncargo { get; set; }
        public bool MostrarVencimentoSemMoverDiaUtil { get; set; }
        public FiltroOID Cobrador { get; set; }
        public FiltroOID ClienteAssociado { get; set; }
        public FiltroIn<int[]> ListaFontesReceita { get; set; }
        /// <summary>
        /// Always read through a null-conditional, so when it is null the managerial step runs only
        /// for the SimpComGerencial model.
        /// </summary>
        public FiltroOID PlanoGerencial1 { get; set; }
        public FiltroOID ContaInicialPlanoGerencial1 { get; set; }
        public FiltroOID ContaFinalPlanoGerencial1 { get; set; }
        /// <summary>
        /// When filled, BuscarMovimentosGerenciais pairs two apportionment accounts per managerial
        /// fact instead of one, and the pair is filtered by both plans.
        /// </summary>
        public FiltroOID PlanoGerencial2 { get; set; }
        public FiltroIn<int[]> ListaTiposDeAcompanhamento { get; set; }
        public FiltroPeriodo PeriodoAcompanhamento { get; set; }
        public bool ApenasUltimoAcompanhamento { get; set; }
        public FiltroIgual<DateTime> DataProximoContato { get; set; }
        
        /// <summary>
        /// Stored as the enum's int value. _InicializaFiltros never leaves it at 0, because 0
        /// becomes Cliente.
        /// </summary>
        public int OrdemRelatorio { get; set; }
        /// <summary>
        /// Null when the filter has no output format selected, because of the null-conditional in
        /// _InicializaFiltros.
        /// </summary>
        private string FormatoDeSaida { get; set; }
        /// <summary>
        /// When true, _InicializaFiltros forces ModeloRelatorio to Analitico and
        /// MostrarDiasEmAtraso to true, so it must be set before filters are initialised.
        /// </summary>
        protected bool ModeloAnalitico { get; set; }
        protected int ModeloRelatorio { get; set; }
        /// <summary>
        /// Both temporary tables are created empty by the main constructor and are filled during
        /// loading. The parameterless constructor leaves them null. Both are dropped at the end of
        /// _CarregarDadosPorModelo, after every row has been mapped.
        /// </summary>
        protected TabelaTemporaria TabelaContaReceberTemp { get; set; }
        protected TabelaTemporaria TabelaGerencialTemp { get; set; }

        private Func<EnterpriseDBContext, string> _ObterOIDsCheques = new Memoize<EnterpriseDBContext, string>(
            dbContext =>
            {
                // RBang unwraps the use case result before the OIDs are projected.
                List<int> OIDsCheques = new ObterTiposDeCompromissoCheque().Executar(dbContext).RBang().Select(x => x.Oid).ToList();
                return String.Join(",", OIDsCheques);
            }).@_();

        /// <summary>
        /// When set, replaces the database date as the current date in the days-late and charge
        /// calculations. Set by DefinirDataParaTeste.
        /// </summary>
        protected DateTime? DataParaTeste { get; set; }

        /// <summary>
        /// Besides passing everything to the base class, this constructor creates the two
        /// temporary-table holders that loading needs and selects JSON serialisation.
        /// </summary>
        public ContaReceberDataSetBase(EnterpriseDBContext dbContext, FiltrosAnaliticoSinteticoContaReceber filtros,
           ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "29";
            SerializarFormato = FormatoSerializacao.Json;
            TabelaContaReceberTemp = new TabelaTemporaria();
            TabelaGerencialTemp = new TabelaTemporaria();
        }

        /// <summary>
        /// Leaves dbContext, filters and the temporary tables unset, so an instance built this way
        /// cannot load data.
        /// </summary>
        public ContaReceberDataSetBase() { }

        // Parâmetros
        [Parametro] public string ParametroListaFiliais { get; set; }
        /// <summary>
        /// The Parametro properties hold display text built by _InicializaParametros from the typed
        /// filters, one string per filter or option.
        /// </summary>
        [Parametro] public string ParametroListaVendedores { get; set; }
        [Parametro] public string ParametroListaClientes { get; set; }
        [Parametro] public string ParametroListaTpOs { get; set; }
        [Parametro] public string ParametroPeriodoVencimento { get; set; }
        [Parametro] public string ParametroPeriodoEmissao { get; set; }
        [Parametro] public string ParametroPeriodoBordero { get; set; }
        [Parametro] public string ParametroPeriodoConsolidacao { get; set; }
        [Parametro] public string ParametroPeriodoProgramacao { get; set; }
        [Parametro] public string ParametroLocalPortador { get; set; }
        [Parametro] public string ParametroSituacao { get; set; }
        [Parametro] public string ParametroSituacaoCartorio { get; set; }
        [Parametro] public string ParametroPeriodoCartorio { get; set; }
        [Parametro] public string ParametroTipoDeCobranca { get; set; }
        [Parametro] public string ParametroListaTiposDeDocumento { get; set; }
        [Parametro] public string ParametroListaClassificacoesClientes { get; set; }
        [Parametro] public string ParametroTipoDeVencimento { get; set; }
        [Parametro] public string ParametroFormaDePagamento { get; set; }
        [Parametro] public string ParametroSituacaoPrevisao { get; set; }
        [Parametro] public string ParametroListaBorderos { get; set; }
        [Parametro] public string ParametroVendedorRelacionadoCliente { get; set; }
        /// <summary>
        /// Holds both movement bounds in a single "min a max" string, or "Não" when neither bound
        /// is set.
        /// </summary>
        [Parametro] public string ParametroMovimentacaoCliente { get; set; }
        [Parametro] public string ParametroContasAutorizadas { get; set; }
        [Parametro] public string ParametroMostrarFoneCliente { get; set; }
        [Parametro] public string ParametroMostrarDiasEmAtraso { get; set; }
        [Parametro] public string ParametroMostrarDataProgramacao { get; set; }
        [Parametro] public string ParametroMostrarAcompanhamento { get; set; }
        [Parametro] public string ParametroMostrarSomenteValorNominal { get; set; }
        [Parametro] public string ParametroAgruparPorVendedor { get; set; }
        [Parametro] public string ParametroQuebrarPorVendedor { get; set; }
        [Parametro] public string ParametroMostrarVendedor { get; set; }
        [Parametro] public string ParametroQuebrarPorCliente { get; set; }
        [Parametro] public string ParametroMostrarAutorizanteCrediario { get; set; }
        [Parametro] public string ParametroClienteRegistroSPC { get; set; }
        [Parametro] public string ParametroStatusEmissao { get; set; }
        [Parametro] public string ParametroUsarDataProgamacaoParaEncargo { get; set; }
        [Parametro] public string ParametroMostrarVencimentoSemMoverDiaUtil { get; set; }
        [Parametro] public string ParametroCobrador { get; set; }
        [Parametro] public string ParametroClienteAssociado { get; set; }
        [Parametro] public string ParametroListaFontesReceita { get; set; }
        [Parametro] public string ParametroOrdemRelatorio { get; set; }
        [Parametro] public string ParametroListaTiposDeAcompanhamento { get; set; }
        [Parametro] public string ParametroPeriodoAcompanhamento { get; set; }
        [Parametro] public string ParametroApenasUltimoAcompanhamento { get; set; }
        [Parametro] public string ParametroDataProximoContato { get; set; }
        /// <summary>
        /// Besides being shown, this value decides whether MontarSelectRelatorio adds the
        /// revenue-source column: it is compared with "Sim".
        /// </summary>
        [Parametro] public string ParametroMostrarFonteReceita { get; set; }

        /// <summary>
        /// Runs every rule in the pipeline against the incoming filter object and returns whether
        /// all of them held. On failure it also builds erroSistema with code E000A, whose text
        /// comes from ObterMensagemErro with the pipeline message substituted for %mensagem.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            erroSistema = null;
            var filtroIn = (FiltrosAnaliticoSinteticoContaReceber)Filtros;

            // The ordering rules only accept 0 or a defined value. QuebrarPorCliente = "S" demands
            // an explicit Cliente order: with OrdemRelatorio 0 the check fails, even though
            // _InicializaFiltros would later turn 0 into Cliente.
            ResultadoValidacao<FiltrosAnaliticoSinteticoContaReceber> resultValidacao =
                new PipelineValidacoes<FiltrosAnaliticoSinteticoContaReceber>(filtroIn)
                .Adicionar(p => p is not null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                .Adicionar(p => p.ModeloRelatorio > 0 && Enum.IsDefined(typeof(OpcoesModeloRelatorio), p.ModeloRelatorio),
                    $"Modelo do relatório é inválido [{filtroIn.ModeloRelatorio}]!")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaFiliais),
                    "ListaFiliais possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaVendedores),
                    "ListaVendedores possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTpOs),
                    "ListaTpOs possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDeDocumento),
                    "ListaTiposDeDocumento possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaClientes),
                    "ListaClientes possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaClassificacoesClientes),
                    "ListaClassificacoesClientes possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDeAcompanhamento),
                    "ListaTiposDeAcompanhamento possui OID inválido.")
                .Adicionar(p => Validadores.ValidarIDs(p.ListaFontesReceita),
                    "ListaFontesReceita possui ID inválido.")

                .Adicionar(p => Validadores.ValidarPeriodo(p.EmissaoInicial, p.EmissaoFinal, false),
                    "Emissão Inicial não pode ser maior que Emissão Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.VencimentoInicial, p.VencimentoFinal, false),
                    "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataProgramacaoInicial, p.DataProgramacaoFinal, false),
                    "Data de Programação Inicial não pode ser maior que data de Programação Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataCartorioInicial, p.DataCartorioFinal, false),
                    "Data de Cartório Inicial não pode ser maior que data de Cartório Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataBorderoInicial, p.DataBorderoFinal, false),
                    "Data de Borderô Inicial não pode ser maior que data de Borderô Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataConsolidacaoInicial, p.DataConsolidacaoFinal, false),
                    "Data de Consolidação Inicial não pode ser maior que data de Consolidação Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataAcompanhamentoInicial, p.DataAcompanhamentoFinal, false),
                    "Data de Acompanhamento Inicial não pode ser maior que data de Acompanhamento Final.")

                .Adicionar(p => p.OrdemRelatorio == 0 || Enum.IsDefined(typeof(OrdenacaoRelatorioContaReceber), p.OrdemRelatorio),
                    $"Ordem do relatório é inválida [{filtroIn.OrdemRelatorio}]!")
                .Adicionar(p => p.QuebrarPorCliente != "S" || p.OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Cliente,
                    "Para quebrar por cliente a ordem deve ser Cliente.")
                .Executar();


            // erroSistema stays null when validation passes, because it was set to null at the
            // start.
            if (!resultValidacao.DadosValidos)
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultValidacao.Mensagem } })
                };

            return resultValidacao.DadosValidos;
        }

        /// <summary>
        /// Converts the raw filter object into the typed filter properties, applying defaults for
        /// absent or unknown values. Everything that builds SQL or display text reads these
        /// properties, so this must run before them.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            FiltrosAnaliticoSinteticoContaReceber filtro = (FiltrosAnaliticoSinteticoContaReceber)Filtros;

            // ModeloAnalitico takes priority over the model chosen in the filter.
            ModeloRelatorio = ModeloAnalitico ? (int)OpcoesModeloRelatorio.Analitico : filtro.ModeloRelatorio;
            ListaFiliais = new(filtro.ListaFiliais, dbContext);
            ListaVendedores = new(filtro.ListaVendedores, dbContext);
            ListaClientes = new(filtro.ListaClientes, dbContext);
            ListaTpOs = new(filtro.ListaTpOs, dbContext);
            PeriodoVencimento = new(filtro.VencimentoInicial, filtro.VencimentoFinal);
            PeriodoEmissao = new(filtro.EmissaoInicial, filtro.EmissaoFinal);
            PeriodoBordero = new(filtro.DataBorderoInicial, filtro.DataBorderoFinal);
            PeriodoConsolidacao = new(filtro.DataConsolidacaoInicial, filtro.DataConsolidacaoFinal);
            PeriodoProgramacao = new(filtro.DataProgramacaoInicial, filtro.DataProgramacaoFinal);
            LocalPortador = new(filtro.LocalPortador);
            Situacao = new(filtro.Situacao);
            // An id that does not map to a value of OpcoesSituacaoCartorio falls back to
            // NaoSeAplica.
            SituacaoCartorio = ((int)filtro.SituacaoCartorio).GetEnumFromID<OpcoesSituacaoCartorio>() ?? OpcoesSituacaoCartorio.NaoSeAplica;
            PeriodoCartorio = new(filtro.DataCartorioInicial, filtro.DataCartorioFinal);
            TipoDeCobranca = new(filtro.TipoDeCobranca);
            ListaTiposDeDocumento = new(filtro.ListaTiposDeDocumento, dbContext);
            ListaClassificacoesClientes = new(filtro.ListaClassificacoesClientes, dbContext);
            TipoDeVencimento = new(filtro.TipoDeVencimento);
            FormaDePagamento = new(filtro.FormaDePagamento);
            SituacaoPrevisao = ((int)filtro.SituacaoPrevisao).GetEnumFromID<OpcoesSituacaoPrevisao>() ?? OpcoesSituacaoPrevisao.TodosMenosConsolidado;
            ListaBorderos = new(filtro.ListaBorderos, dbContext);
            VendedorRelacionadoCliente = new(filtro.VendedorRelacionadoCliente);
            MovimentacaoMinimaCliente = new(filtro.MovimentacaoMinimaCliente);
            MovimentacaoMaximaCliente = new(filtro.MovimentacaoMaximaCliente);
            // The same pattern applies to ContasAutorizadas, ClienteRegistroSPC and StatusEmissao:
            // unknown letters become Ambos, which adds no SQL condition.
            ContasAutorizadas = filtro.ContasAutorizadas.GetEnumFromStringValue<OpcoesContasAutorizadas>() ?? OpcoesContasAutorizadas.Ambos;
            // Flags follow the "S" convention: any other value, including null, gives false.
            MostrarFoneCliente = filtro.MostrarFoneCliente == "S";
            // Examples: model Sintetico (2) with "S" gives false; Sintetico2 (4) with "S" gives
            // true; ModeloAnalitico gives true whatever the filter says.
            MostrarDiasEmAtraso = ModeloAnalitico || (ModeloRelatorio.IsIn((int)OpcoesModeloRelatorio.Sintetico2, (int)OpcoesModeloRelatorio.Simplificado2, (int)OpcoesModeloRelatorio.Sintetico3) && filtro.MostrarDiasEmAtraso == "S");
            MostrarDataProgramacao = filtro.MostrarDataProgramacao == "S";
            MostrarAcompanhamento = filtro.MostrarAcompanhamento == "S";
            MostrarSomenteValorNominal = filtro.MostrarSomenteValorNominal == "S";
            AgruparPorVendedor = filtro.AgruparPorVendedor == "S";
            QuebrarPorVendedor = filtro.QuebrarPorVendedor == "S";
            MostrarVendedor = filtro.MostrarVendedor == "S";
            QuebrarPorCliente = filtro.QuebrarPorCliente == "S";
            MostrarAutorizanteCrediario = filtro.MostrarAutorizanteCrediario == "S";
            ClienteRegistroSPC = filtro.ClienteRegistroSPC.GetEnumFromStringValue<OpcoesRegistroSPC>() ?? OpcoesRegistroSPC.Ambos;
            StatusEmissao = filtro.StatusEmissao.GetEnumFromStringValue<OpcoesStatusEmissao>() ?? OpcoesStatusEmissao.Ambos;
            ListaFontesReceita = new(filtro.ListaFontesReceita, dbContext);
            UsarDataProgamacaoParaEncargo = filtro.UsarDataProgamacaoParaEncargo == "S";
            MostrarVencimentoSemMoverDiaUtil = filtro.MostrarVencimentoSemMoverDiaUtil == "S";
            Cobrador = new(filtro.Cobrador);
            ClienteAssociado = new(filtro.ClienteAssociado);
            ListaTiposDeAcompanhamento = new(filtro.ListaTiposDeAcompanhamento, dbContext);
            PeriodoAcompanhamento = new(filtro.DataAcompanhamentoInicial, filtro.DataAcompanhamentoFinal);
            ApenasUltimoAcompanhamento = filtro.ApenasUltimoAcompanhamento == "S";
            DataProximoContato = new(filtro.DataProximoContato);
            // Zero or negative values become Cliente, so MontarClausulaOrderBy and the grouping
            // step always receive a defined order.
            OrdemRelatorio = filtro.OrdemRelatorio > 0 ? filtro.OrdemRelatorio : (int)OrdenacaoRelatorioContaReceber.Cliente;
            FormatoDeSaida = filtro.FormatoSaidaSelecionado?.Nome;

            // With no filial chosen, the list becomes the filiais the current user is authorised
            // for. If the user has none, it becomes a one-element array holding 0, so the list is
            // never empty when loading begins.
            if (!ListaFiliais.FiltroPreenchido())
            {
                ListaFiliais.Valor = new ListarFiliaisAutorizadasPorUsuario()
                    .Executar(ParametrosImutaveis.OidUsuario, dbContext).RBang()
                    .Filiais.Select(x => x.Oid).ToArray();

                if (ListaFiliais.Valor.Length == 0)
                    ListaFiliais.Valor = new int[1];
            }
        }

        /// <summary>
        /// Builds the display strings from the typed filters, so it depends on _InicializaFiltros
        /// having run. It also queries the database for several names and for the revenue-source
        /// check.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // List filters are turned into name lists through MontarListaFiltro, and "Não" is
            // passed as the second argument of _MontarParametroString.
            ParametroListaFiliais = _MontarParametroString(MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false), "Não");
            ParametroListaVendedores = _MontarParametroString(MontarListaFiltro.NomesVendedores(dbContext, ListaVendedores), "Não");
            ParametroListaClientes = _MontarParametroString(MontarListaFiltro.NomesPessoas(dbContext, ListaClientes), "Não");
            ParametroListaTpOs = _MontarParametroString(MontarListaFiltro.NomesTpOs(dbContext, ListaTpOs), "Não");
            ParametroListaClassificacoesClientes = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaClassificacoesClientes), "Não");
            ParametroListaTiposDeDocumento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeDocumento), "Não");
            ParametroListaBorderos = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaBorderos), "Não");
            ParametroListaTiposDeAcompanhamento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeAcompanhamento), "Não");

            // Each period is rendered by _MontarParametroPeriodo from its FiltroPeriodo.
            ParametroPeriodoEmissao = _MontarParametroPeriodo(PeriodoEmissao);
            ParametroPeriodoVencimento = _MontarParametroPeriodo(PeriodoVencimento);
            ParametroPeriodoProgramacao = _MontarParametroPeriodo(PeriodoProgramacao);
            ParametroPeriodoConsolidacao = _MontarParametroPeriodo(PeriodoConsolidacao);
            ParametroPeriodoCartorio = _MontarParametroPeriodo(PeriodoCartorio);
            ParametroPeriodoBordero = _MontarParametroPeriodo(PeriodoBordero);
            ParametroPeriodoAcompanhamento = _MontarParametroPeriodo(PeriodoAcompanhamento);

            ParametroMostrarFoneCliente = _MontarParametroSimNao(MostrarFoneCliente);
            ParametroMostrarAcompanhamento = _MontarParametroSimNao(MostrarAcompanhamento);
            ParametroMostrarAutorizanteCrediario = _MontarParametroSimNao(MostrarAutorizanteCrediario);
            ParametroMostrarDiasEmAtraso = _MontarParametroSimNao(MostrarDiasEmAtraso);
            ParametroMostrarDataProgramacao = _MontarParametroSimNao(MostrarDataProgramacao);
            ParametroMostrarSomenteValorNominal = _MontarParametroSimNao(MostrarSomenteValorNominal);
            ParametroAgruparPorVendedor = _MontarParametroSimNao(AgruparPorVendedor);
            ParametroQuebrarPorVendedor = _MontarParametroSimNao(QuebrarPorVendedor);
            ParametroMostrarVendedor = _MontarParametroSimNao(MostrarVendedor);
            ParametroQuebrarPorCliente = _MontarParametroSimNao(QuebrarPorCliente);
            ParametroUsarDataProgamacaoParaEncargo = _MontarParametroSimNao(UsarDataProgamacaoParaEncargo);
            ParametroMostrarVencimentoSemMoverDiaUtil = _MontarParametroSimNao(MostrarVencimentoSemMoverDiaUtil);
            ParametroApenasUltimoAcompanhamento = _MontarParametroSimNao(ApenasUltimoAcompanhamento);

            // Single-OID filters resolve their item name through ObterNome before formatting.
            ParametroLocalPortador = _MontarParametroString(LocalPortador.ObterNome(dbContext), "Não");
            ParametroSituacao = _MontarParametroString(Situacao.ObterNome(dbContext), "Não");
            ParametroTipoDeVencimento = _MontarParametroString(TipoDeVencimento.ObterNome(dbContext), "Não");
            ParametroTipoDeCobranca = _MontarParametroString(TipoDeCobranca.ObterNome(dbContext), "Não");
            ParametroFormaDePagamento = _MontarParametroString(FormaDePagamento.ObterNome(dbContext), "Não");
            ParametroVendedorRelacionadoCliente = _MontarParametroString(VendedorRelacionadoCliente.ObterNome(dbContext), "Não");
            ParametroCobrador = _MontarParametroString(Cobrador.ObterNome(dbContext), "Não");
            // Each enum option is passed together with its default value, the same defaults that
            // _InicializaFiltros applies.
            ParametroContasAutorizadas = _MontarParametroEnum(ContasAutorizadas, OpcoesContasAutorizadas.Ambos);
            ParametroClienteRegistroSPC = _MontarParametroEnum(ClienteRegistroSPC, OpcoesRegistroSPC.Ambos);
            ParametroStatusEmissao = _MontarParametroEnum(StatusEmissao, OpcoesStatusEmissao.Ambos);
            ParametroSituacaoPrevisao = _MontarParametroEnum(SituacaoPrevisao, OpcoesSituacaoPrevisao.TodosMenosConsolidado);
            ParametroSituacaoCartorio = _MontarParametroEnum(SituacaoCartorio, OpcoesSituacaoCartorio.NaoSeAplica);

            // Amounts use pt-BR "N2" formatting, and a missing bound shows as 0,00. Example:
            // minimum 1500.5 and no maximum gives "1.500,50 a 0,00".
            if (MovimentacaoMinimaCliente.FiltroPreenchido() || MovimentacaoMaximaCliente.FiltroPreenchido())
                ParametroMovimentacaoCliente = $"{(MovimentacaoMinimaCliente.FiltroPreenchido() ? MovimentacaoMinimaCliente.Valor!.Value.ToString("N2", new CultureInfo("pt-BR")) : "0,00")} a {(MovimentacaoMaximaCliente.FiltroPreenchido() ? MovimentacaoMaximaCliente.Valor!.Value.ToString("N2", new CultureInfo("pt-BR")) : "0,00")}";
            else
                ParametroMovimentacaoCliente = "Não";

            ParametroOrdemRelatorio = _MontarParametroEnum<OrdenacaoRelatorioContaReceber>(OrdemRelatorio);
            ParametroDataProximoContato = _MontarParametroData(DataProximoContato);
            ParametroListaFontesReceita = _MontarParametroString(MontarListaFiltro.NomesFontesReceita(dbContext, ListaFontesReceita), "Não");
            // The column is shown whenever FONTERECEITA has any row at all, whether or not
            // ListaFontesReceita is filled.
            ParametroMostrarFonteReceita = _MontarParametroSimNao(ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM FONTERECEITA (NOLOCK)", dbContext));
        }

        /// <summary>
        /// Loads and computes the report rows. It fills the temporary table, reads previewed
        /// charges and the current date, runs the main select, and then for each row works out days
        /// late, previewed charges, the business-day due date, the amount to receive and the
        /// grouping keys before mapping to T.
        /// </summary>
        protected List<T> _CarregarDadosPorModelo<T>() where T : class, new()
        {
            // Must come first: the charge query, the main select and the managerial join all read
            // TabelaContaReceberTemp, and possibly TabelaGerencialTemp.
            GerarTabelaTemporaria();
            var todosEncargos = BuscarEncargosPrevistos();
            // The database date is truncated, so the comparisons with Programacao and the
            // days-late calculation work on whole days.
            DateTime dataAtual = DataParaTeste ?? new UseCases.ObterDataHoraBD().Executar(dbContext).Truncar();
            SqlQueryBuilder querySelect = MontarSelectRelatorio();
            List<ObjetoContaReceberCompleto> contasReceber = querySelect.BuscarDados<ObjetoContaReceberCompleto>(dbContext, false, false);

            // Each use-case instance is created once and reused for every row.
            ObterProximoDiaUtil obterProximoDiaUtil = new();
            CalcularDiasAtraso calcularDiasAtraso = new();
            CalcularEncargoDescontoPrevisto calcularEncargoDescontoPrevisto = new();
            List<T> resultado = new();

            foreach (ObjetoContaReceberCompleto contaReceber in contasReceber)
            {
                // For open accounts the reference date is today, or the scheduled date when
                // UsarDataProgamacaoParaEncargo is set and that date is later. Otherwise it is the
                // payment date, or today if there is none. Example: open, today on the 10th,
                // scheduled on the 15th, flag on gives the 15th. When Programacao is null the
                // comparison is false, so the cast is never reached.
                DateTime dataCalculoDiasAtraso = contaReceber.OidSituacao == SituacaoReceber.ABERTO
                    ? (UsarDataProgamacaoParaEncargo && contaReceber.Programacao > dataAtual ? (DateTime)contaReceber.Programacao : dataAtual)
                    : (DateTime)(contaReceber.Pagamento ?? dataAtual);

                DateTime? vencimentoUtil = null;

                // Rows whose OidSituacao is 2348 skip the days-late calculation and keep the
                // DiasAtraso value the mapping gave them.
                if (contaReceber.OidSituacao != 2348)
                {
                    var calcularDiasAtrasoOutput = calcularDiasAtraso
                        .Executar(new CalcularDiasAtrasoInput()
                        {
                            Vencimento = contaReceber.Vencimento,
                            Pagamento = dataCalculoDiasAtraso,
                            FilialOid = contaReceber.OidFilial
                        }, dbContext).RBang();

                    // CalcularDiasAtraso may also return the business-day due date. It is kept so
                    // the charge calculation and the due-date shift below can reuse it.
                    contaReceber.DiasAtraso = calcularDiasAtrasoOutput.Dias;
                    if (calcularDiasAtrasoOutput.VencimentoUtil.PossuiValor())
                        vencimentoUtil = (DateTime)calcularDiasAtrasoOutput.VencimentoUtil;
                }

                // Only open accounts that are not CREDITO_COMPENSACAO get previewed charges. For
                // these rows the SQL sums of charges and discounts are 0, because they only count
                // LIQUIDADO accounts, so the additions below do not double count.
                if (contaReceber.OidTipo != TipoDocumento.CREDITO_COMPENSACAO
                    && contaReceber.OidSituacao == SituacaoReceber.ABERTO)
                {
                    // An ILookup returns an empty sequence for a key it does not hold, so accounts
                    // without charges simply skip the inner loop.
                    var encargosPrevistos = todosEncargos[contaReceber.Oid];

                    // The next business day is looked up here only when there are charges to
                    // compute and CalcularDiasAtraso gave none.
                    if (encargosPrevistos?.Count() > 0 && !vencimentoUtil.PossuiValor())
                        vencimentoUtil = obterProximoDiaUtil.Executar(new() { Data = contaReceber.Vencimento, FilialOid = contaReceber.OidFilial, ContaReceber = true }, dbContext).RBang().DiaUtil;

                    foreach (var encargo in encargosPrevistos)
                    {
                        // Each charge is computed against the business-day due date when known,
                        // otherwise the stored due date, and against the same reference date used
                        // for days late.
                        CalcularEncargoDescontoPrevistoInput calcularEncargoDescontoPrevistoInput = new()
                        {
                            OidSuperCategoria = encargo.OidSuperCategoria,
                            ValorBase = encargo.ValorBase,
                            ValorEncargo = encargo.ValorEncargo,
                            OidTratamento = encargo.OidTratamento,
                            IncidenciaDesconto = encargo.IncidenciaDesconto,
                            Vencimento = vencimentoUtil.PossuiValor() ? (DateTime)vencimentoUtil : contaReceber.Vencimento,
                            Pagamento = dataCalculoDiasAtraso,
                            OidFilial = encargo.OidFilial,
                            UltimaBaixaParcial = encargo.UltimaBaixaParcial
                        };
                        var calcularEncargoDescontoPrevistoOutput = calcularEncargoDescontoPrevisto.Executar(calcularEncargoDescontoPrevistoInput, dbContext).RBang();

                        // The flags are checked in order, so a result marked as a discount is
                        // never counted elsewhere. Anything not flagged as discount, notary costs
                        // or fee goes to ValorEncargos.
                        if (calcularEncargoDescontoPrevistoOutput.Desconto)
                            contaReceber.ValorDescontos += calcularEncargoDescontoPrevistoOutput.ValorCalculado;
                        else if (calcularEncargoDescontoPrevistoOutput.CustasCartorio)
                            contaReceber.ValorCustasCartorio += calcularEncargoDescontoPrevistoOutput.ValorCalculado;
                        else if (calcularEncargoDescontoPrevistoOutput.Tarifa)
                            contaReceber.ValorTarifas += calcularEncargoDescontoPrevistoOutput.ValorCalculado;
                        else
                            contaReceber.ValorEncargos += calcularEncargoDescontoPrevistoOutput.ValorCalculado;
                    }
                }

                // Unless the caller wants the raw due date, Vencimento is replaced by the business
                // day. The lookup runs only if the earlier steps found none, and because it comes
                // after the charge loop, the charges always used the unshifted date as their
                // fallback.
                if (!MostrarVencimentoSemMoverDiaUtil)
                {
                    if (!vencimentoUtil.PossuiValor())
                        vencimentoUtil = obterProximoDiaUtil.Executar(new() { Data = contaReceber.Vencimento, FilialOid = contaReceber.OidFilial, ContaReceber = true }, dbContext).RBang().DiaUtil;

                    if (vencimentoUtil.PossuiValor())
                        contaReceber.Vencimento = (DateTime)vencimentoUtil;
                }

                // Examples: open with nominal 1000, credits 200, charges 30 and discounts 10 gives
                // 1000 - 200 + 30 - 10 = 820. The same values on a liquidated account give 1020,
                // since credits are left out. ValorTarifas and ValorCustasCartorio never enter
                // ValorAReceber in any branch.
                if (MostrarSomenteValorNominal)
                    contaReceber.ValorAReceber = contaReceber.ValorNominal;
                else
                    if (contaReceber.OidSituacao == SituacaoReceber.LIQUIDADO)
                {
                    contaReceber.ValorAReceber = contaReceber.ValorNominal
                                + contaReceber.ValorEncargos
                                - contaReceber.ValorDescontos;

                    // For liquidated CREDITO_COMPENSACAO documents the credit value is shown as 0.
                    // Their charge sums are also 0, because the SQL join excludes that type.
                    if (contaReceber.OidTipo == TipoDocumento.CREDITO_COMPENSACAO)
                        contaReceber.ValorCreditos = 0;
                }
                else if (contaReceber.OidSituacao == 2401)
                {
                    contaReceber.ValorAReceber = contaReceber.ValorNominal;
                    contaReceber.ValorNominal = 0;
                }
                else
                {
                    contaReceber.ValorAReceber = contaReceber.ValorNominal
                                - contaReceber.ValorCreditos
                                + contaReceber.ValorEncargos
                                - contaReceber.ValorDescontos;
                }

                // Grupo1 follows the chosen order. Dates use yyyy-MM-dd so the key sorts as text;
                // Vencimento+TpO gives "yyyy-MM-dd-<OidTpO>"; ValorDocumento puts every row into
                // one empty-key group. The vencimento key uses the date after the business-day
                // shift.
                if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Cliente)
                    contaReceber.Grupo1 = contaReceber.OidCliente.ToString();
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Vencimento)
                    contaReceber.Grupo1 = contaReceber.Vencimento.ToString("yyyy-MM-dd");
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Portador)
                    contaReceber.Grupo1 = contaReceber.OidPortador.ToString();
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.ValorDocumento)
                    contaReceber.Grupo1 = "";
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Emissao)
                    contaReceber.Grupo1 = contaReceber.Emissao.ToString("yyyy-MM-dd");
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.VencimentoMaisTpO)
                    contaReceber.Grupo1 = contaReceber.Vencimento.ToString("yyyy-MM-dd") + "-" + contaReceber.OidTpO.ToString();
                else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.FilialMaisCliente)
                    contaReceber.Grupo1 = contaReceber.OidFilial.ToString() + "-" + contaReceber.OidCliente.ToString();
                else
                    contaReceber.Grupo1 = contaReceber.OidCliente.ToString();

                // With vendor grouping, the order key moves to Grupo2 and the vendor OID becomes
                // the outer group. OidVendedor is only selected when MostrarVendedor or
                // AgruparPorVendedor is set, and this branch guarantees the latter.
                if (AgruparPorVendedor)
                {
                    contaReceber.Grupo2 = contaReceber.Grupo1;
                    contaReceber.Grupo1 = contaReceber.OidVendedor.ToString();
                }

                // In the third-party cheque model the cheque issuer, when present, replaces the
                // account name as the row description.
                if (ModeloRelatorio == (int)OpcoesModeloRelatorio.ChequeTerceiros &&
                   !string.IsNullOrWhiteSpace(contaReceber.EmitenteCheque))
                    contaReceber.Descricao = contaReceber.EmitenteCheque;

                T novoResultado = contaReceber.MapearPara<T>(false);
                resultado.Add(novoResultado);
            }

            // The tables are dropped only after the loop, because every earlier query reads them.
            TabelaContaReceberTemp.ExcluirTabela();
            TabelaGerencialTemp.ExcluirTabela();
            return resultado;
        }

        /// <summary>
        /// Loads the charges attached to open accounts in the temporary table and groups them by
        /// account OID. When the situation filter picks something other than ABERTO, no account in
        /// the table can be open, so an empty lookup is returned without querying.
        /// </summary>
        private ILookup<int, EncargoContaAReceber> BuscarEncargosPrevistos()
        {
            List<EncargoContaAReceber> encargos = null;

            if (!Situacao.FiltroPreenchido() || Situacao.Valor == SituacaoReceber.ABERTO)
            {
                SqlTextBuilder queryEncargos = new();
                // ValorBase is the open balance, VALORNAMOEDA1 minus CREDITOACUMULADO: 1000
                // nominal with 200 credited gives 800. CATEGORIA and TIPODEDOCUMENTO are both
                // joined on the charge type, supplying the super-category and the treatment.
                queryEncargos.Adicionar("SELECT CR.OID OidContaReceber, E.VALOR ValorEncargo, E.INCIDENCIA IncidenciaDesconto, T.RTRATAMENTO OidTratamento,")
                             .Adicionar("C.RSUPER OidSuperCategoria, E.RTIPO OidTipo, (CR.VALORNAMOEDA1 - CR.CREDITOACUMULADO) ValorBase, CR.VENCIMENTO Vencimento,")
                             .Adicionar("CR.PROGRAMACAO Programacao, CR.ULTIMABAIXAPARCIAL UltimaBaixaParcial, CR.REMITENTE OidFilial")
                             .Adicionar("FROM " + TabelaContaReceberTemp.Nome + " TMP")
                             .Adicionar(" JOIN ENCARGO E ON E.RITEM = TMP.OID")
                             .Adicionar(" JOIN CATEGORIA C ON C.OID = E.RTIPO")
                             .Adicionar(" JOIN TIPODEDOCUMENTO T ON T.OID = E.RTIPO")
                             .Adicionar(" JOIN CONTAARECEBER_R CR ON CR.OID = TMP.OID")
                             .Adicionar("WHERE CR.RSITUACAO = " + SituacaoReceber.ABERTO)
                             .Adicionar("ORDER BY CR.OID");

                encargos = queryEncargos.BuscarDados<EncargoContaAReceber>(dbContext, false, false);
            }
            else
            {
                encargos = new();
            }

            var encargosResultado = encargos.ToLookup(r => r.OidContaReceber);
            return encargosResultado;
        }

        /// <summary>
        /// Creates TabelaContaReceberTemp holding the OIDs and a few columns of every account that
        /// passes all filters. It then narrows that table by client movement and by managerial
        /// match when those options apply. Every later query works from this table.
        /// </summary>
        private void GerarTabelaTemporaria()
        {
            SqlQueryBuilder select = new();
            select.AddSelect("SELECT CR.OID, CR.RDOCDEORIGEM, CR.RDESTINATARIO, CR.RSITUACAO, ", false)
                  .AddSelect("SP.DESCRICAO AS SituacaoPrevisao, SC.DESCRICAO AS SituacaoCartorio, ", false);

            // The phone is the first value of the two listed communication types for the client,
            // taking addresses classified as 1068 first, then the newest address, then the type
            // and IDENT.
            if (MostrarFoneCliente)
                select.AddSelect("( SELECT TOP 1 VALOR FROM COMUNICACAO T (NOLOCK)", false)
                  .AddSelect("    JOIN ENDERECO_R E (NOLOCK) ON E.OID = T.RENDERECO", false)
                  .AddSelect("    JOIN CLASSIFICACAO C (NOLOCK) ON C.RITEM = E.OID", false)
                  .AddSelect("    WHERE T.RITEM = CR.RDESTINATARIO AND T.RTIPO IN (1071,1075)", false)
                  .AddSelect("    ORDER BY " +
                             "(CASE WHEN C.RCATEGORIA = 1068 THEN 0 ELSE 1 END), E.CRIADOEM DESC, E.OID DESC, T.RTIPO, T.IDENT ) AS FONECLIENTE", false);
            else
                select.AddSelect("CAST('' AS VARCHAR(20)) AS FONECLIENTE", true);

            // The inline VALUES lists translate the prevision and notary codes into labels. Being
            // LEFT JOINs, unknown codes give a null label rather than dropping the account.
            select.AddFrom("FROM CONTAARECEBER_R CR (NOLOCK)", false)
                    .AddFrom(" LEFT JOIN (VALUES ", false)
                          .AddFrom("        (1, 'Previsto'), ", false)
                          .AddFrom("        (2, 'Consolidado'), ", false)
                          .AddFrom("        (3, 'Confirmado'), ", false)
                          .AddFrom("        (4, 'Liberado'), ", false)
                          .AddFrom("        (-1, 'Pendente Previsto'), ", false)
                          .AddFrom("        (-3, 'Pendente Confirmado') ", false)
                         .AddFrom("      ) AS SP(Codigo, Descricao) ON SP.CODIGO = CR.SITUACAOPREVISAO ", false)
                    .AddFrom(" LEFT JOIN (VALUES ", false)
                          .AddFrom("        (0, ''), ", false)
                          .AddFrom("        (1, 'Cartório'), ", false)
                          .AddFrom("        (2, 'Protesto'), ", false)
                          .AddFrom("        (3, 'Juízo') ", false)
                         .AddFrom("      ) AS SC(Codigo, Descricao) ON SC.CODIGO = CR.SITUACAOPROTESTO ", false);

            // An inner join, so rows without a bordero drop out whenever a bordero filter is set.
            // The BO.CRIADOEM condition in MontarClausulaWhere needs this alias.
            if (ListaBorderos.FiltroPreenchido() || PeriodoBordero.FiltroPreenchido())
                select.AddFrom(" JOIN BORDEROARECEBER_R BO (NOLOCK) ON BO.OID = CR.RBORDEROARECEBER ", false);

            // Supplies the DV alias that MontarClausulaWhere filters with DV.RVENDEDOR when
            // MostrarVendedor is set. When MostrarVendedor is not set, vendors are matched through
            // an EXISTS subquery instead.
            if (MostrarVendedor && ListaVendedores.FiltroPreenchido())
                select.AddFrom(" JOIN DIVISAODAVENDA DV (NOLOCK) ON DV.RDOCDEORIGEM = CR.OID AND DV.TIPODEVENDEDOR = 1 ", false);

            // The cheque completeness conditions refer to CH columns, so this join has to exist
            // whenever PreenchimentoCheque is set.
            if (PreenchimentoCheque != OpcoesPreenchimentoCheque.NaoSeAplica)
                select.AddFrom(" LEFT JOIN CONTAARECEBERCHEQUE CH ON CH.RCONTAARECEBER = CR.OID", false);

            // true applies every filter here. The main select later passes false and adds no
            // filters, so the final row set comes entirely from this table.
            MontarClausulaWhere(select, true);
            TabelaContaReceberTemp.CriarTabelaViaSelect("RelContaReceber", select.Texto, dbContext, select.ParametrosSql);

            // This runs after the table exists because the movement sums are taken over the rows
            // in it.
            if (MovimentacaoMinimaCliente.FiltroPreenchido() || MovimentacaoMaximaCliente.FiltroPreenchido())
                AplicarFiltroMovimentacaoClientes();

            // Accounts with no matching managerial movement are deleted, so only accounts present
            // in TabelaGerencialTemp reach the report.
            if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial ||
                PlanoGerencial1?.FiltroPreenchido() == true)
            {
                BuscarMovimentosGerenciais();
                ExecutarSQL.Executar(dbContext, $"DELETE FROM {TabelaContaReceberTemp.Nome} WHERE OID NOT IN (SELECT DISTINCT OID FROM {TabelaGerencialTemp.Nome})");
            }
        }

        /// <summary>
        /// Builds the main query over the temporary table. It joins names and codes, the settled
        /// charge sums and any optional columns the options ask for, then the ordering from
        /// MontarClausulaOrderBy.
        /// </summary>
        private SqlQueryBuilder MontarSelectRelatorio()
        {
            SqlQueryBuilder select = new();

            select.AddSelect("SELECT CR.Oid, CR.Codigo, CR.Serie, CR.Nome Descricao, CR.CodigoInterno, DO.CODIGO DocDeOrigem,", false)
                  .AddSelect("CR.Emissao, CR.Vencimento, CR.LimiteCartorio AS DataCartorio, CR.ValorNaMoeda1 ValorNominal, CR.CreditoAcumulado ValorCreditos, ", false)
                  .AddSelect("CR.Pagamento, CR.Programacao, CR.RTIPODECOBRANCA OidTipoDeCobranca, CR.CodigoBarra NumeroBancario, CR.UltimaBaixaParcial,", false)
                  .AddSelect("FIL.OID OidFilial, FIL.NOME Filial, FIL.FILIAL CodigoFilial, CLI.OID OidCliente, CLI.NOME Cliente, PORT.NOME LocalPortador, ", false)
                  .AddSelect("CR.RDOCDEORIGEM OidDocDeOrigem, CR.RTIPO OidTipo, CR.SituacaoPrevisao CodigoSituacaoPrevisao, CR.SituacaoProtesto CodigoSituacaoCartorio, ", false)
                  .AddSelect("TPO.NOME TpO, CR.RSITUACAO OidSituacao, SIT.Nome Situacao, CR.RPORTADOR OidPortador, ISNULL(BO.Nome,'') AS Bordero, BO.CRIADOEM AS DataBordero,", false)
                  .AddSelect("TIPO.NOME TipoDeDocumento, TCOB.NOME TipoDeCobranca, TMP.FoneCliente, CR.RTPO OidTpO, TMP.SituacaoPrevisao AS Status, TMP.SituacaoCartorio, ", false)
                  .AddSelect("ISNULL(R.Descontos,0) ValorDescontos,", false)
                  .AddSelect("ISNULL(R.Juros,0) ValorEncargos,", false)
                  .AddSelect("ISNULL(R.CustasCartorio,0) ValorCustasCartorio,", false)
                  .AddSelect("ISNULL(R.Tarifa,0) ValorTarifas", false);

            // The inner joins to client, filial, TpO and the ITEM lookups drop any account lacking
            // one of them. Borderos are LEFT joined and only for OIDs above 7; otherwise Bordero
            // shows ''.
            select.AddFrom("FROM " + TabelaContaReceberTemp.Nome + " TMP ", false)
                    .AddFrom(" JOIN CONTAARECEBER_R CR (NOLOCK) ON CR.OID = TMP.OID ", false)
                    .AddFrom(" LEFT JOIN DOCDEORIGEM_R DO (NOLOCK) ON DO.OID = CR.RDOCDEORIGEM ", false)
                    .AddFrom(" JOIN PESSOA_R CLI (NOLOCK) ON CLI.OID = CR.RDESTINATARIO ", false)
                    .AddFrom(" JOIN FILIALCAD FIL (NOLOCK) ON FIL.OID = CR.REMITENTE ", false)
                    .AddFrom(" JOIN TPO_R TPO (NOLOCK) ON TPO.OID = CR.RTPO ", false)
                    .AddFrom(" LEFT JOIN BORDEROARECEBER_R BO (NOLOCK) ON BO.OID = CR.RBORDEROARECEBER AND BO.OID > 7 ", false)
                    .AddFrom(" JOIN ITEM SIT (NOLOCK) ON SIT.OID = CR.RSITUACAO ", false)
                    .AddFrom(" JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CR.RTIPO ", false)
                    .AddFrom(" JOIN ITEM TCOB (NOLOCK) ON TCOB.OID = CR.RTIPODECOBRANCA ", false)
                    .AddFrom(" JOIN ITEM PORT (NOLOCK) ON PORT.OID = CR.RPORTADOR ", false);

            // Sums payments of the listed financial act types with RESTORNO = 7, split by
            // super-category: 2337 into Descontos, 2330 into Juros or CustasCartorio depending on
            // the CUSTAS_CARTORIO type, and 37619 into Tarifa. Each sum counts only for LIQUIDADO
            // accounts, and CREDITO_COMPENSACAO documents get no match, so ISNULL gives 0.
            select.AddFrom(" LEFT JOIN (SELECT ACAO.RCONTA, ", false)

                .AddFrom("                SUM(CASE WHEN (C.RSUPER = 2337 AND TMP1.RSITUACAO = " + SituacaoReceber.LIQUIDADO + ") THEN P.VALOR ELSE 0 END) Descontos, ", false)
                .AddFrom($"                SUM(CASE WHEN (C.RSUPER = 2330 AND TMP1.RSITUACAO = " + SituacaoReceber.LIQUIDADO + $" AND P.RTIPO <> {Oid.Categoria.CUSTAS_CARTORIO }) THEN P.VALOR ELSE 0 END) Juros, ", false)
                .AddFrom($"                SUM(CASE WHEN (C.RSUPER = 2330 AND TMP1.RSITUACAO = " + SituacaoReceber.LIQUIDADO + $" AND P.RTIPO = {Oid.Categoria.CUSTAS_CARTORIO}) THEN P.VALOR ELSE 0 END) CustasCartorio, ", false)
                .AddFrom("                SUM(CASE WHEN (C.RSUPER = 37619 AND TMP1.RSITUACAO = " + SituacaoReceber.LIQUIDADO + ") THEN P.VALOR ELSE 0 END) Tarifa ", false)
                .AddFrom("            FROM " + TabelaContaReceberTemp.Nome + " TMP1 ", false)
                .AddFrom("             JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RCONTA = TMP1.OID ", false)
                .AddFrom("             JOIN ATOFINANCEIRO ATO (NOLOCK) ON ATO.OID = ACAO.RATOFINANCEIRO ", false)
                .AddFrom("             JOIN PAGAMENTO P (NOLOCK) ON P.RACAOFINANCEIRA = ACAO.OID ", false)
                .AddFrom("             JOIN CATEGORIA C (NOLOCK) ON C.OID = P.RTIPO ", false)
                .AddFrom("            WHERE ATO.RTIPO IN ( 2718, 23744, 2719, 2721, 2722 ) ", false)
                .AddFrom("                 AND ATO.RESTORNO = 7 ", false)
                .AddFrom("                 AND C.RSUPER IN (2330, 2337, 37619) ", false)
                .AddFrom($"            GROUP BY ACAO.RCONTA) R ON R.RCONTA = TMP.OID AND CR.RTIPO != {TipoDocumento.CREDITO_COMPENSACAO} ", false);

            // The approvers come from the order linked to the origin document. The order number is
            // taken from VENDASSCAD when it has NUMORD, otherwise from NFSAIDACAD. Codes with no
            // match show as empty text.
            if (MostrarAutorizanteCrediario)
            {
                select.AddSelect(",", true)
                    .AddSelect("RTRIM(ISNULL(S1.NOMEAUT,'')) AS AutorizanteLimite,", false)
                    .AddSelect("RTRIM(ISNULL(S2.NOMEAUT,'')) AS AutorizanteAtraso,", false)
                    .AddSelect("RTRIM(ISNULL(S3.NOMEAUT,'')) AS AutorizanteCredito", false);

                select.AddFrom(" LEFT JOIN VENDASSCAD VSC (NOLOCK) ON VSC.OIDDOCDEORIGEM = CR.RDOCDEORIGEM AND VSC.OIDDOCDEORIGEM > 7", false)
                        .AddFrom(" LEFT JOIN NFSAIDACAD NF (NOLOCK) ON NF.OIDDOCDEORIGEM = CR.RDOCDEORIGEM AND NF.OIDDOCDEORIGEM > 7", false)
                        .AddFrom(" LEFT JOIN PEDICLICAD PED (NOLOCK) ON PED.NUMPED = (CASE WHEN VSC.NUMORD IS NULL THEN NF.NUMPED ELSE VSC.NUMPED END) AND PED.NUMPED NOT IN (0, 7)", false)
                        .AddFrom(" LEFT JOIN SENHVENCAD S1 (NOLOCK) ON S1.CODSEN = PED.LIBLIMI", false)
                        .AddFrom(" LEFT JOIN SENHVENCAD S2 (NOLOCK) ON S2.CODSEN = PED.LIBATRA", false)
                        .AddFrom(" LEFT JOIN SENHVENCAD S3 (NOLOCK) ON S3.CODSEN = PED.LIBCRED", false);
            }

            // FOR XML PATH joins every follow-up of the account itself, newest first, each
            // prefixed with CR+LF and formatted as user - note - dd/mm/yyyy hh:mi (styles 103 and
            // 108). STUFF then removes the first two characters, the leading line break.
            if (MostrarAcompanhamento)
            {
                select.AddSelect(", STUFF(", true)
                        .AddSelect("            (SELECT CHAR(13) + CHAR(10) + TRIM(USU.NOME) + ' - ' + TRIM(ACOM.OBSERVACAO) + ' - ' + CONVERT(VARCHAR(10), ACOM.DATA, 103) + ' ' + CONVERT(VARCHAR(5), ACOM.DATA, 108)", false)
                        .AddSelect("                FROM ACOMPANHAMENTO ACOM (NOLOCK)", false)
                        .AddSelect("                  JOIN USUARIO_R USU (NOLOCK) ON USU.OID = ACOM.RUSUARIO", false)
                        .AddSelect("                WHERE ACOM.RITEM = TMP.OID", false)
                        .AddSelect("                ORDER BY ACOM.DATA DESC", false)
                        .AddSelect("                FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'),", false)
                        .AddSelect("            1, 2, ''", false)
                        .AddSelect("            ) AS Acompanhamento", false);
            }

            // A LEFT JOIN, so accounts with no type-1 vendor stay in the report, and each matching
            // DIVISAODAVENDA row produces its own output row.
            if (MostrarVendedor || AgruparPorVendedor)
            {
                select.AddSelect(", VEN.OID OidVendedor, VEN.NOME Vendedor, VEN.CODIGO CodigoVendedor", true);
                select.AddFrom(" LEFT JOIN DIVISAODAVENDA DV ON DV.RDOCDEORIGEM = CR.OID AND DV.TIPODEVENDEDOR = 1", false)
                      .AddFrom(" LEFT JOIN ITEM VEN ON VEN.OID = DV.RVENDEDOR ", false);
            }

            if (ParametroMostrarFonteReceita == "Sim")
            {
                select.AddSelect(", FR.NOME NomeFonteReceita", true);
                select.AddFrom(" LEFT JOIN FONTERECEITA FR ON FR.ID = CR.TWIDFONTERECEITA ", false);
            }

            // Movimento is the highest numeric ATO.NOME among the account's financial acts with
            // RESTORNO up to 7. It is converted through DECIMAL(34) so the maximum is numeric,
            // then back to text.
            if (ModeloRelatorio == (int)OpcoesModeloRelatorio.ComMovimento)
            {
                select.AddSelect(", ", true)
                      .AddSelect("( SELECT CONVERT(VARCHAR,MAX(CONVERT(DECIMAL(34),ATO.NOME))) ", false)
                      .AddSelect("    FROM ACAOFINANCEIRA ACAO (NOLOCK) JOIN ATOFINANCEIRO_R ATO (NOLOCK) ON ATO.OID = ACAO.RATOFINANCEIRO ", false)
                      .AddSelect($"    WHERE ACAO.RCONTA = CR.OID AND ATO.RESTORNO <= 7 AND ISNUMERIC(ATO.NOME) = 1 ) AS Movimento", false);
            }

            // The GER join is an inner join. In the SimpComGerencial model TabelaGerencialTemp is
            // not DISTINCT, so an account appears once per managerial account or account pair; for
            // other models it holds distinct OIDs.
            if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial ||
                PlanoGerencial1?.FiltroPreenchido() == true)
            {
                if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial)
                    select.AddSelect(", ", true)
                          .AddSelect("GER.OidContaContabil1, GER.OidContaContabil2, GER.NomeContaContabil1, GER.NomeContaContabil2", false);

                select.AddFrom(" JOIN " + TabelaGerencialTemp.Nome + " GER ON GER.OID = CR.OID", false);
            }

            // Cheque columns are needed both for the third-party cheque model and for the
            // completeness filter; the join is a LEFT JOIN so non-cheque accounts remain.
            if (ModeloRelatorio == (int)OpcoesModeloRelatorio.ChequeTerceiros
                || PreenchimentoCheque != OpcoesPreenchimentoCheque.NaoSeAplica)
            {
                select.AddSelect(", ", true)
                    .AddSelect("CH.NOMEEMITENTE EmitenteCheque, CH.CPFCNPJEMITENTE CpfCnpjCheque, CH.NumeroCheque, ", false)
                    .AddSelect("CH.NUMEROBANCO NumeroBancoCheque, CH.NUMEROAGENCIA NumeroAgenciaCheque, CH.NUMEROCONTA NumeroContaCheque", false);
                select.AddFrom(" LEFT JOIN CONTAARECEBERCHEQUE CH ON CH.RCONTAARECEBER = CR.OID", false);
            }

            MontarClausulaWhere(select, false);
            select.AddOrderBy("ORDER BY " + MontarClausulaOrderBy(), false);

            return select;
        }

        /// <summary>
        /// Adds every filter condition to a query, but only when gerandoTemporaria is true; called
        /// with false, it leaves the query unchanged. The two local functions turn the prevision
        /// and notary options into lists of stored codes.
        /// </summary>
        private void MontarClausulaWhere(SqlQueryBuilder sql, bool gerandoTemporaria)
        {
            Func<int[]> obterCondicoesSitPrevizao = () =>
            {
                switch (SituacaoPrevisao)
                {
                    case OpcoesSituacaoPrevisao.TodosMenosConsolidado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Previsto, (int)OpcoesSituacaoPrevisao.Confirmado, (int)OpcoesSituacaoPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.Previsto:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Previsto };
                    case OpcoesSituacaoPrevisao.Confirmado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Confirmado };
                    case OpcoesSituacaoPrevisao.Liberado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.PrevistoMaisConfirmado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Previsto, (int)OpcoesSituacaoPrevisao.Confirmado };
                    case OpcoesSituacaoPrevisao.ConfirmadoMaisLiberado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Confirmado, (int)OpcoesSituacaoPrevisao.Liberado };
                    case OpcoesSituacaoPrevisao.ConfirmadoMaisConsolidado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Confirmado, (int)OpcoesSituacaoPrevisao.Consolidado };
                    case OpcoesSituacaoPrevisao.Consolidado:
                        return new int[] { (int)OpcoesSituacaoPrevisao.Consolidado };
                    default:
                        return Array.Empty<int>();
                }
            };

            Func<int[]> obterCondicoesSitCartorio = () =>
            {
                switch (SituacaoCartorio)
                {
                    case OpcoesSituacaoCartorio.Todos:
                        return new int[] { (int)OpcoesSituacaoCartorio.Cartorio, (int)OpcoesSituacaoCartorio.Protesto, (int)OpcoesSituacaoCartorio.Juizo };
                    case OpcoesSituacaoCartorio.Cartorio:
                        return new int[] { (int)OpcoesSituacaoCartorio.Cartorio };
                    case OpcoesSituacaoCartorio.Protesto:
                        return new int[] { (int)OpcoesSituacaoCartorio.Protesto };
                    case OpcoesSituacaoCartorio.Juizo:
                        return new int[] { (int)OpcoesSituacaoCartorio.Juizo };
                    case OpcoesSituacaoCartorio.ProtestoECartorio:
                        return new int[] { (int)OpcoesSituacaoCartorio.Protesto, (int)OpcoesSituacaoCartorio.Cartorio };
                    case OpcoesSituacaoCartorio.CartorioEJuizo:
                        return new int[] { (int)OpcoesSituacaoCartorio.Cartorio, (int)OpcoesSituacaoCartorio.Juizo };
                    case OpcoesSituacaoCartorio.ProtestoEJuizo:
                        return new int[] { (int)OpcoesSituacaoCartorio.Protesto, (int)OpcoesSituacaoCartorio.Juizo };
                    default:
                        return Array.Empty<int>();
                }
            };

            // All these conditions refer to CR, BO, DV and CH as aliased in GerarTabelaTemporaria,
            // so they only fit that query.
            if (gerandoTemporaria)
            {
                sql.AddWhereCondicao("CR.EMISSAO", PeriodoEmissao);
                sql.AddWhereCondicao("CR.VENCIMENTO", PeriodoVencimento);
                sql.AddWhereCondicao("CR.PROGRAMACAO", PeriodoProgramacao);
                sql.AddWhereCondicao("BO.CRIADOEM", PeriodoBordero);
                sql.AddWhereCondicao("CR.LIMITECARTORIO", PeriodoCartorio);

                // Consolidation dates are taken from financial acts of type 2720 with RESTORNO up
                // to 7. Only accounts with at least one such act inside the period are kept.
                if (PeriodoConsolidacao.FiltroPreenchido())
                    sql.AddWhereAnd("EXISTS(SELECT 1 FROM ACAOFINANCEIRA A1 (NOLOCK) JOIN ATOFINANCEIRO_R A2 (NOLOCK) ON A2.OID = A1.RATOFINANCEIRO ", false)
                     .AddWhere("           WHERE A1.RCONTA = CR.OID AND A2.RTIPO = 2720 AND A2.RESTORNO <= 7 ", false)
                     .AddWhereCondicao("A2.DATA", PeriodoConsolidacao, true)
                     .AddWhere(")", true);

                // An associated client only applies above OID 7. Without a client list it keeps
                // members of that group. With one, it keeps the union of the group's members and
                // the RGRUPO values of AGRUPAMENTO rows whose RITEM is in the list. In every other
                // case the client list is applied directly.
                if (ClienteAssociado.FiltroPreenchido() && ClienteAssociado.Valor > 7 && !ListaClientes.FiltroPreenchido())
                {
                    sql.AddWhereAnd($"CR.RDESTINATARIO IN (SELECT RITEM FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND RGRUPO = {ClienteAssociado.Valor})", false);
                }
                else if (ClienteAssociado.FiltroPreenchido() && ClienteAssociado.Valor > 7 && ListaClientes.FiltroPreenchido())
                {
                    sql.AddWhereAnd($"CR.RDESTINATARIO IN (SELECT RITEM FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND RGRUPO = {ClienteAssociado.Valor}", false)
                       .AddWhere( "       UNION", false)
                       .AddWhere("       SELECT RGRUPO FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND " + ListaClientes.ToSqlWhere("RITEM") + ")", false);
                }
                else
                {
                    sql.AddWhereCondicao("CR.RDESTINATARIO", ListaClientes);
                }

                // Keeps accounts whose client has at least one classification in the chosen list.
                if (ListaClassificacoesClientes.FiltroPreenchido())
                    sql.AddWhereAnd("EXISTS(SELECT 1 FROM CLASSIFICACAO CL WHERE CL.RITEM = CR.RDESTINATARIO AND " + ListaClassificacoesClientes.ToSqlWhere("CL.RCATEGORIA") + ")");

                if (ClienteRegistroSPC != OpcoesRegistroSPC.Ambos)
                    sql.AddWhereAnd($"CR.RDESTINATARIO {(ClienteRegistroSPC == OpcoesRegistroSPC.SemRegistro ? "NOT" : "")} IN ( SELECT RITEM FROM ADITIVO WHERE RDEFINICAO = 30634 AND SVALOR = 'S' )");

                if (StatusEmissao != OpcoesStatusEmissao.Ambos)
                    sql.AddWhereAnd($"CR.STATUSEMISSAO = {(StatusEmissao == OpcoesStatusEmissao.Emitidos ? "1" : "0")}");

                if (ContasAutorizadas == OpcoesContasAutorizadas.Sim)
                    sql.AddWhereAnd("CR.AUTORIZADO = 1");
                else if (ContasAutorizadas == OpcoesContasAutorizadas.Nao)
                    sql.AddWhereAnd("ISNULL(CR.AUTORIZADO,0) = 0");

                sql.AddWhereCondicao("CR.REMITENTE", ListaFiliais);
                sql.AddWhereCondicao("CR.RPORTADOR", LocalPortador);
                sql.AddWhereCondicao("CR.RTIPODEVENCIMENTO", TipoDeVencimento);
                sql.AddWhereCondicao("CR.RFORMADEPAGAR", FormaDePagamento);
                sql.AddWhereCondicao("CR.RSITUACAO", Situacao);
                sql.AddWhereCondicao("CR.RBORDEROARECEBER", ListaBorderos);
                sql.AddWhereCondicao("CR.RTPO", ListaTpOs);
                sql.AddWhereCondicao("CR.TWIDFONTERECEITA", ListaFontesReceita);

                int[] condicoesSituacaoPrevisao = obterCondicoesSitPrevizao();
                if (condicoesSituacaoPrevisao.Length > 0)
                    sql.AddWhereCondicaoIn("CR.SITUACAOPREVISAO", condicoesSituacaoPrevisao);
                else
                    sql.AddWhereAnd("CR.SITUACAOPREVISAO > 0");

                // The notary codes are passed even when the array is empty, which is the case for
                // NaoSeAplica.
                int[] condicoesSitCartorio = obterCondicoesSitCartorio();
                sql.AddWhereCondicaoIn("CR.SITUACAOPROTESTO", condicoesSitCartorio);

                // Matches every type listed under the chosen one in DESCENDENCIA, not only the
                // exact OID.
                if (TipoDeCobranca.FiltroPreenchido())
                    sql.AddWhereAnd($"CR.RTIPODECOBRANCA IN (SELECT RSUB FROM DESCENDENCIA (NOLOCK) WHERE RSUPER = {TipoDeCobranca.Valor})");

                // Pairs with the join in GerarTabelaTemporaria: the DV alias exists only when
                // MostrarVendedor is set and the vendor list is filled, and otherwise vendors are
                // matched through EXISTS.
                if (MostrarVendedor)
                    sql.AddWhereCondicao("DV.RVENDEDOR", ListaVendedores);
                else if (ListaVendedores.FiltroPreenchido())
                    sql.AddWhereAnd("EXISTS(SELECT 1 FROM DIVISAODAVENDA DV WHERE DV.RDOCDEORIGEM = CR.OID AND DV.TIPODEVENDEDOR = 1 AND " + ListaVendedores.ToSqlWhere("DV.RVENDEDOR") + ")");

                if (PreenchimentoCheque != OpcoesPreenchimentoCheque.NaoSeAplica)
                {
                    // Non-cheque document types always pass. For cheque types, Incompleto keeps
                    // rows where any cheque field or the barcode is blank and Preenchido keeps
                    // rows where all of them are filled; blank means null or only spaces.
                    if (PreenchimentoCheque == OpcoesPreenchimentoCheque.Incompleto)
                        sql.AddWhereAnd($"(CR.RTIPO NOT IN ({_ObterOIDsCheques(dbContext)}) OR (ISNULL(LEN(RTRIM(CH.NOMEEMITENTE)),0) = 0 OR ISNULL(LEN(RTRIM(CH.CPFCNPJEMITENTE)),0) = 0 OR ISNULL(LEN(RTRIM(CH.NumeroCheque)),0) = 0 OR ", false)
                           .AddWhere("     ISNULL(LEN(RTRIM(CH.NUMEROBANCO)),0) = 0 OR ISNULL(LEN(RTRIM(CH.NUMEROAGENCIA)),0) = 0 OR ISNULL(LEN(RTRIM(CH.NUMEROCONTA)),0) = 0 OR ISNULL(LEN(RTRIM(CR.CODIGOBARRA)),0) = 0))", false);
                    else if (PreenchimentoCheque == OpcoesPreenchimentoCheque.Preenchido)
                        sql.AddWhereAnd($"(CR.RTIPO NOT IN ({_ObterOIDsCheques(dbContext)}) OR (ISNULL(LEN(RTRIM(CH.NOMEEMITENTE)),0) > 0 AND ISNULL(LEN(RTRIM(CH.CPFCNPJEMITENTE)),0) > 0 AND ISNULL(LEN(RTRIM(CH.NumeroCheque)),0) > 0 AND ", false)
                           .AddWhere("     ISNULL(LEN(RTRIM(CH.NUMEROBANCO)),0) > 0 AND ISNULL(LEN(RTRIM(CH.NUMEROAGENCIA)),0) > 0 AND ISNULL(LEN(RTRIM(CH.NUMEROCONTA)),0) > 0 AND ISNULL(LEN(RTRIM(CR.CODIGOBARRA)),0) > 0))", false);
                }

                #region Filtro de Data e Listagem de Acompanhamento

                // Matches follow-ups recorded either on the account or on its client, using the
                // same type and date conditions for both. With ApenasUltimoAcompanhamento only the
                // latest follow-up of that item, by date and then OID, may match.
                if (ListaTiposDeAcompanhamento.FiltroPreenchido() || PeriodoAcompanhamento.FiltroPreenchido())
                {
                    SqlTextBuilder query = new();

                    query.AdicionarAndCondicao("RTIPO", ListaTiposDeAcompanhamento);
                    query.AdicionarAndCondicao("DATA", PeriodoAcompanhamento);

                    sql.AddWhereAnd($@"EXISTS( SELECT 1 FROM ACOMPANHAMENTO A1 
                                WHERE A1.RITEM = CR.OID {query.Texto} {(ApenasUltimoAcompanhamento ? " AND OID = (SELECT TOP 1 D.OID FROM ACOMPANHAMENTO D WHERE D.RITEM = CR.OID ORDER BY D.DATA DESC, D.OID DESC)" : "")}
                                UNION ALL
                                SELECT 1 FROM ACOMPANHAMENTO A2 
                                WHERE A2.RITEM = CR.RDESTINATARIO {query} {(ApenasUltimoAcompanhamento ? " AND OID = (SELECT TOP 1 D.OID FROM ACOMPANHAMENTO D WHERE D.RITEM = CR.RDESTINATARIO ORDER BY D.DATA DESC, D.OID DESC)" : "")} )");
                }

                #endregion
            }
        }

        /// <summary>
        /// Picks the ORDER BY list for the chosen order. QuebrarPorCliente moves Cliente and
        /// OidCliente to the front. Vendor grouping is prefixed next and the managerial accounts
        /// outermost. Example: Emissao with vendor grouping and SimpComGerencial gives
        /// GER.NomeContaContabil1, GER.OidContaContabil1, GER.NomeContaContabil2,
        /// GER.OidContaContabil2, Vendedor, CodigoVendedor, CR.Emissao, LocalPortador,
        /// CR.RPORTADOR, Cliente, OidCliente.
        /// </summary>
        private string MontarClausulaOrderBy()
        {
            string orderBy = "";
            // Ordenar
            if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Cliente)
            {
                orderBy = "Cliente, OidCliente, CR.Vencimento, LocalPortador, CR.RPORTADOR";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Vencimento)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, CR.Vencimento, LocalPortador, CR.RPORTADOR";
                else
                    orderBy = "CR.Vencimento, LocalPortador, CR.RPORTADOR, Cliente, OidCliente";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Portador)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, LocalPortador, CR.RPORTADOR, CR.Vencimento";
                else
                    orderBy = "LocalPortador, CR.RPORTADOR, CR.Vencimento, Cliente, OidCliente";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.ValorDocumento)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, ValorNominal, Filial, CodigoFilial, LocalPortador, CR.RPORTADOR";
                else
                    orderBy = "ValorNominal, Filial, CodigoFilial, Cliente, OidCliente, LocalPortador, CR.RPORTADOR";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.Emissao)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, CR.Emissao, LocalPortador, CR.RPORTADOR";
                else
                    orderBy = "CR.Emissao, LocalPortador, CR.RPORTADOR, Cliente, OidCliente";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.VencimentoMaisTpO)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, CR.Vencimento, TPO.NOME, LocalPortador, CR.RPORTADOR";
                else
                    orderBy = "CR.Vencimento, TPO.NOME, LocalPortador, CR.RPORTADOR, Cliente, OidCliente";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioContaReceber.FilialMaisCliente)
            {
                if (QuebrarPorCliente)
                    orderBy = "Cliente, OidCliente, Filial, CodigoFilial, CR.Vencimento, LocalPortador, CR.RPORTADOR";
                else
                    orderBy = "Filial, CodigoFilial, Cliente, OidCliente, CR.Vencimento, LocalPortador, CR.RPORTADOR";
            }
            else
            {
                orderBy = "Cliente, OidCliente, CR.Vencimento, LocalPortador, CR.RPORTADOR";
            }

            // Vendedor and CodigoVendedor are aliases that MontarSelectRelatorio adds whenever
            // AgruparPorVendedor is set.
            if (AgruparPorVendedor)
                orderBy = "Vendedor, CodigoVendedor, " + orderBy;

            if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial)
                orderBy = "GER.NomeContaContabil1, GER.OidContaContabil1, GER.NomeContaContabil2, GER.OidContaContabil2, " + orderBy;

            return orderBy;
        }

        /// <summary>
        /// Sums VALORNAMOEDA1 per client over the accounts in the temporary table, keeps the
        /// clients whose sum fits the bounds in a second temporary table, and deletes from the
        /// report table every account whose client is not there. Example: bounds 1000 to 5000, a
        /// client with accounts of 800 and 900 sums 1700 and stays.
        /// </summary>
        private void AplicarFiltroMovimentacaoClientes()
        {
            TabelaTemporaria temp = new TabelaTemporaria();

            string query =
              $@"SELECT CR.RDESTINATARIO, SUM(CR.VALORNAMOEDA1) MOVIMENTACAO
                FROM CONTAARECEBER_R CR
                 JOIN {TabelaContaReceberTemp.Nome} TMP ON TMP.OID = CR.OID
                GROUP BY CR.RDESTINATARIO
                HAVING ";

            // The HAVING clause uses BETWEEN when both bounds are set and a single comparison
            // otherwise. This method is only called when at least one bound is set.
            if (MovimentacaoMinimaCliente.FiltroPreenchido() && MovimentacaoMaximaCliente.FiltroPreenchido())
                query += $"SUM(CR.VALORNAMOEDA1) BETWEEN {SqlHelper.FormatarValorSql(MovimentacaoMinimaCliente.Valor, false)} AND {SqlHelper.FormatarValorSql(MovimentacaoMaximaCliente.Valor, false)}";
            else if (MovimentacaoMinimaCliente.FiltroPreenchido())
                query += $"SUM(CR.VALORNAMOEDA1) >= {SqlHelper.FormatarValorSql(MovimentacaoMinimaCliente.Valor, false)}";
            else if (MovimentacaoMaximaCliente.FiltroPreenchido())
                query += $"SUM(CR.VALORNAMOEDA1) <= {SqlHelper.FormatarValorSql(MovimentacaoMaximaCliente.Valor, false)}";

            temp.CriarTabelaViaSelect("MovimentCliCR", query, dbContext);

            // When no minimum is set, every client in the report table not yet in the movement
            // table is inserted with a movement of 0 before the delete runs.
            if (!MovimentacaoMinimaCliente.FiltroPreenchido())
            {
                ExecutarSQL.Executar(dbContext,
                    $@"INSERT INTO {temp.Nome} 
                    SELECT DISTINCT RDESTINATARIO, 0 FROM {TabelaContaReceberTemp.Nome} T1
                    WHERE NOT EXISTS(SELECT 1 FROM {temp.Nome} T2 WHERE T2.RDESTINATARIO = T1.RDESTINATARIO)");
            }

            ExecutarSQL.Executar(dbContext,
                $@"DELETE FROM {TabelaContaReceberTemp.Nome}
                    WHERE NOT EXISTS(SELECT 1 FROM {temp.Nome} T2 WHERE T2.RDESTINATARIO = {TabelaContaReceberTemp.Nome}.RDESTINATARIO)");

            // The movement table is only needed for the delete above and is dropped at once.
            temp.ExcluirTabela();
        }

        /// <summary>
        /// Fills TabelaGerencialTemp with the accounts whose own managerial movements, or those of
        /// their origin document, are apportioned to accounts of the chosen plan and inside the
        /// chosen account range. In the SimpComGerencial model it also stores the account OIDs and
        /// names used for the extra columns and sorting; otherwise it keeps distinct OIDs only.
        /// </summary>
        private void BuscarMovimentosGerenciais()
        {
            SqlTextBuilder queryGerenciais = new();

            // With a second plan, FR and FR2 are two apportionment rows of the same managerial
            // fact, so each fact yields every pairing of its accounts. C1 is then restricted to
            // plan 1 and C2 to plan 2.
            if (PlanoGerencial2.FiltroPreenchido())
            {
                if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial)
                    queryGerenciais
                        .Adicionar("SELECT CR.OID, FR.RCONTACONTABIL AS OIDCONTACONTABIL1, C1.NOME AS NOMECONTACONTABIL1, ")
                        .Adicionar("FR2.RCONTACONTABIL AS OIDCONTACONTABIL2, C2.NOME AS NOMECONTACONTABIL2");
                else
                    queryGerenciais.Adicionar("SELECT DISTINCT CR.OID");

                queryGerenciais.Adicionar("FROM " + TabelaContaReceberTemp.Nome + " CR (NOLOCK)")
                    .Adicionar($" JOIN MOVIMENTOGERENCIAL_R MOV (NOLOCK) ON MOV.RORIGEM IN (CR.OID, CR.RDOCDEORIGEM) AND MOV.RORIGEM > 7 ")
                    .Adicionar(" JOIN FATOGERENCIAL FG (NOLOCK) ON MOV.OID = FG.RMOVIMENTOGERENCIAL ")
                    .Adicionar(" JOIN FILTRODERATEIO FR (NOLOCK) ON FR.RFATOGERENCIAL = FG.OID ")
                    .Adicionar(" JOIN FILTRODERATEIO FR2 (NOLOCK) ON FR2.RFATOGERENCIAL = FG.OID ")
                    .Adicionar(" JOIN CONTACONTABIL_R C1 (NOLOCK) ON C1.OID = FR.RCONTACONTABIL ")
                    .Adicionar(" JOIN CONTACONTABIL_R C2 (NOLOCK) ON C2.OID = FR2.RCONTACONTABIL ")
                    .Adicionar("WHERE 1=1");
            }
            else
            {
                // With one plan, the second account is filled with 0 and '' so the table keeps the
                // same columns in both branches.
                if (ModeloRelatorio == (int)OpcoesModeloRelatorio.SimpComGerencial)
                    queryGerenciais.Adicionar("SELECT CR.OID, RATEIO.RCONTACONTABIL AS OIDCONTACONTABIL1, CONTAB.NOME AS NOMECONTACONTABIL1, ")
                                .Adicionar("0 AS OIDCONTACONTABIL2, '' AS NOMECONTACONTABIL2");
                else
                    queryGerenciais.Adicionar("SELECT DISTINCT CR.OID");

                queryGerenciais.Adicionar("FROM " + TabelaContaReceberTemp.Nome + " CR (NOLOCK)")
                    .Adicionar($" JOIN MOVIMENTOGERENCIAL MOV (NOLOCK) ON MOV.RORIGEM IN (CR.OID, CR.RDOCDEORIGEM) AND MOV.RORIGEM > 7 ")
                    .Adicionar(" JOIN FATOGERENCIAL FATO (NOLOCK) ON FATO.RMOVIMENTOGERENCIAL = MOV.OID")
                    .Adicionar(" JOIN FILTRODERATEIO RATEIO (NOLOCK) ON RATEIO.RFATOGERENCIAL = FATO.OID ")
                    .Adicionar(" JOIN CONTACONTABIL_R CONTAB (NOLOCK) ON CONTAB.OID = RATEIO.RCONTACONTABIL")
                    .Adicionar("WHERE 1=1");
            }

            if (PlanoGerencial2.FiltroPreenchido())
            {
                queryGerenciais.AdicionarAndCondicao("C1.RPLANODECONTAS", PlanoGerencial1);
                queryGerenciais.AdicionarAndCondicao("C2.RPLANODECONTAS", PlanoGerencial2);

                queryGerenciais.AdicionarAndCondicaoFaixaHierarquia("C1.HIERARQUIAMASCARA",
                                           ContaInicialPlanoGerencial1.ObterHierarquiaContaContabil(dbContext),
                                           ContaFinalPlanoGerencial1.ObterHierarquiaContaContabil(dbContext));
            }
            else
            {
                // Here the plan is passed as an SQL parameter and may match either the accounting
                // account's plan or the apportionment's plan.
                queryGerenciais.ParametrosSql.Add("@OidPlanoGerencial1", PlanoGerencial1.Valor);
                queryGerenciais.Adicionar(" AND (CONTAB.RPLANODECONTAS = @OidPlanoGerencial1 OR RATEIO.RPLANODECONTAS = @OidPlanoGerencial1)");

                // The account range is compared on the hierarchy mask of the initial and final
                // accounts of plan 1.
                queryGerenciais.AdicionarAndCondicaoFaixaHierarquia("CONTAB.HIERARQUIAMASCARA",
                           ContaInicialPlanoGerencial1.ObterHierarquiaContaContabil(dbContext),
                           ContaFinalPlanoGerencial1.ObterHierarquiaContaContabil(dbContext));
            }

            // The SQL parameters added above are passed along with the text, so
            // @OidPlanoGerencial1 is bound when the table is created.
            TabelaGerencialTemp.CriarTabelaViaSelect("RelContaReceber2", queryGerenciais.Texto, dbContext, queryGerenciais.ParametrosSql);
        }

        /// <summary>
        /// Reads a company-level parameter by its internal name for the company in
        /// ParametrosImutaveis, using the context passed in rather than the instance field, and
        /// unwraps the result with RBang.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            ObterParametroInput input = new()
            {
                NomeInterno = nomeInterno,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            return new ObterParametros().Executar(input, dbContext, true).RBang().Valor;
        }

        /// <summary>
        /// Fixes the date used as today in _CarregarDadosPorModelo; call it before loading.
        /// </summary>
        public void DefinirDataParaTeste(DateTime data)
        {
            DataParaTeste = data;
        }

        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioContaReceber>();
        }

        /// <summary>
        /// Only the report models with Id 1 and 2 are offered here, although validation still
        /// accepts any defined model.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            var modelos = _ConverterEnumParaListaOpcaoFiltro<OpcoesModeloRelatorio>();
            modelos = modelos.Where(x => x.Id <= 2).ToList();

            List<OpcoesFiltroDatasetOutput> opcoesFiltro = new()
            {
                new()
                {
                    // Filter names come from nameof, so each option list is keyed by the property
                    // name it feeds.
                    NomeFiltro = nameof(ContaReceberDataSetBase.SituacaoPrevisao),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoPrevisao>()
                },
                new()
                {
                    NomeFiltro = nameof(ContaReceberDataSetBase.SituacaoCartorio),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoCartorio>()
                },
                new()
                {
                    NomeFiltro = nameof(ContaReceberDataSetBase.ClienteRegistroSPC),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesRegistroSPC>()
                },
                new()
                {
                    NomeFiltro = nameof(ContaReceberDataSetBase.StatusEmissao),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesStatusEmissao>()
                },
                new()
                {
                    NomeFiltro = nameof(ContaReceberDataSetBase.ContasAutorizadas),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesContasAutorizadas>()
                },
                new()
                {
                    NomeFiltro = nameof(ModeloRelatorio),
                    Opcoes = modelos
                }
            };

            return opcoesFiltro;
        }

        /// <summary>
        /// Receives the main select by column alias. The loading loop then rewrites DiasAtraso,
        /// Vencimento, the charge values, ValorAReceber and the group keys before it is mapped to
        /// the caller's type.
        /// </summary>
        public record ObjetoContaReceberCompleto
        {
            /// <summary>
            /// Example: Codigo "123  " and Serie "A " give "123/A"; a blank Serie gives "123".
            /// </summary>
            public string NumeroDocumento { get => Codigo.TrimEnd() + (!string.IsNullOrWhiteSpace(Serie) ? "/" + Serie.TrimEnd() : ""); }
            public string Descricao { get; set; }
            public string Cliente { get; set; }
            public string Filial { get; set; }
            public string CodigoFilial { get; set; }
            public string LocalPortador { get; set; }
            public string Vendedor { get; set; }
            public string DocDeOrigem { get; set; }
            public DateTime Emissao { get; set; }
            public DateTime Vencimento { get; set; }
            public DateTime? Programacao { get; set; }
            public DateTime? Pagamento { get; set; }
            public decimal ValorNominal { get; set; }
            public decimal ValorCreditos { get; set; }
            public decimal ValorAReceber { get; set; }
            public int DiasAtraso { get; set; }
            public string Situacao { get; set; }
            public string Status { get; set; }
            public string TpO { get; set; }
            public string Bordero { get; set; }
            public DateTime? DataBordero { get; set; }
            public string TipoDeDocumento { get; set; }
            public decimal ValorEncargos { get; set; }
            public decimal ValorDescontos { get; set; }
            public decimal ValorTarifas { get; set; }
            public decimal ValorCustasCartorio { get; set; }
            public string FoneCliente { get; set; }
            public string NumeroBancario { get; set; }
            public string TipoDeCobranca { get; set; }
            public string SituacaoCartorio { get; set; }
            public DateTime? DataCartorio { get; set; }
            public string Movimento { get; set; }
            public string Acompanhamento { get; set; }
            public string AutorizanteLimite { get; set; }
            public string AutorizanteAtraso { get; set; }
            public string AutorizanteCredito { get; set; }
            /// <summary>
            /// The open amount counts nominal minus credits only, without charges or discounts.
            /// Example: 1000 and 200 give 800 for an open account and 0 for any other situation.
            /// </summary>
            public decimal ValorEmAberto { get { return OidSituacao != SituacaoReceber.ABERTO ? 0 : (ValorNominal - ValorCreditos); } }
            public decimal ValorAReceberEmAberto { get { return OidSituacao != SituacaoReceber.ABERTO ? 0 : ValorAReceber; } }
            /// <summary>
            /// Days late at 0 or below count as not yet due. Example: an open row with DiasAtraso 5
            /// and ValorAReceber 820 gives ValorVencido 820 and ValorAVencer 0.
            /// </summary>
            public decimal ValorAVencer { get { return DiasAtraso > 0 || OidSituacao != SituacaoReceber.ABERTO ? 0 : ValorAReceber; } }
            public decimal ValorVencido { get { return DiasAtraso <= 0 || OidSituacao != SituacaoReceber.ABERTO ? 0 : ValorAReceber; } }
            /// <summary>
            /// Only liquidated accounts report a received amount, which is their computed
            /// ValorAReceber.
            /// </summary>
            public decimal ValorRecebido { get { return OidSituacao != SituacaoReceber.LIQUIDADO ? 0 : ValorAReceber; } }
            public int OidVendedor { get; set; }
            public int OidContaContabil1 { get; set; }
            public int OidContaContabil2 { get; set; }
            public string NomeContaContabil1 { get; set; }
            public string NomeContaContabil2 { get; set; }
            /// <summary>
            /// Grupo1 is the outer grouping key built from the chosen order, or the vendor OID when
            /// grouping by vendor, in which case the order key moves to Grupo2.
            /// </summary>
            public string Grupo1 { get; set; }
            public string Grupo2 { get; set; }
            public string DescricaoQuebra { get; set; }
            public string EmitenteCheque { get; set; }
            public string CpfCnpjCheque { get; set; }
            public string NumeroCheque { get; set; }
            public string NumeroBancoCheque { get; set; }
            public string NumeroAgenciaCheque { get; set; }
            public string NumeroContaCheque { get; set; }
            public int Oid { get; set; }
            public string Codigo { get; set; }
            public string Serie { get; set; }
            public int OidSituacao { get; set; }
            /// <summary>
            /// The raw prevision and notary codes are kept alongside the Status and
            /// SituacaoCartorio labels that come from the temporary table.
            /// </summary>
            public int CodigoSituacaoPrevisao { get; set; }
            public int CodigoSituacaoCartorio { get; set; }
            public int OidFilial { get; set; }
            public int OidCliente { get; set; }
            public int OidTipo { get; set; }
            public int OidTpO { get; set; }
            public int OidPortador { get; set; }
        }
        /// <summary>
        /// One charge attached to an open account, as loaded by BuscarEncargosPrevistos and grouped
        /// by OidContaReceber. The load loop passes its category, base, value, treatment, discount
        /// date, filial and last partial settlement to CalcularEncargoDescontoPrevisto, taking the
        /// due date and reference date from the account row instead.
        /// </summary>
        protected record EncargoContaAReceber
        {
            public int OidContaReceber { get; set; }
            public int OidTipo { get; set; }
            public int OidSuperCategoria { get; set; }
            public int OidTratamento { get; set; }
            public decimal ValorEncargo { get; set; }
            public DateTime? IncidenciaDesconto { get; set; }
            public DateTime? Programacao { get; set; }
            public DateTime? Vencimento { get; set; }
            public DateTime? UltimaBaixaParcial { get; set; }
            public int OidFilial { get; set; }
            /// <summary>
            /// The account's open balance at load time, nominal value minus accumulated credit,
            /// used as the base for the charge calculation.
            /// </summary>
            public decimal ValorBase { get; set; }
        }
    }
}
