/*
 * Builds the data for a stock-turnover report: for a filtered set of products it works out the net
 * quantity moved in each of three date periods, next to current stock, reservations, open
 * purchases and related figures. _InicializaFiltros wraps the raw filters, _ExecutarValidacoes
 * checks them and _InicializaParametros turns them into display strings. _Carregar fills a
 * temporary product table, then runs three SQL UPDATE passes per period: invoiced sales are added,
 * pending order quantities are added and returns are subtracted. MontarQueryFinal then joins that
 * table with stock and order subqueries. Each row becomes an ObjetoGiroEstoque in Dados, and the
 * temporary table is dropped in a finally block.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Erros;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VENDAS_EMPRESA = Enterprise.Utils.Parametros.SistemaVendas.Empresa;

namespace Enterprise.Datasets.Estoque.GiroDeEstoque
{
    /// <summary>
    /// Report dataset whose instance state is shared across the whole load: the filter wrappers and
    /// TabelaTempProduto are read by every SQL builder below, so _InicializaFiltros must run before
    /// _InicializaParametros or _Carregar.
    /// </summary>
    public class GiroDeEstoqueDataSet : Dataset<GiroDeEstoqueDataSet>
    {
        #region Metodos

        /// <summary>
        /// Passes the context, the raw filter object and the immutable parameters to the base
        /// Dataset; the raw filters are expected to be a FiltrosGiroDeEstoque, because the
        /// validation and initialisation methods cast them to that type.
        /// </summary>
        public GiroDeEstoqueDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis)
           : base(dbContext, filtros, parametrosImutaveis)
        {
            // Access-menu code for this report, set once at construction.
            CodigoMenuAcesso = "11";
        }

        /// <summary>
        /// Temporary table holding one row per selected product with its unit, conversion factor
        /// and the three period totals; created by BuscarProdutos and dropped at the end of
        /// _Carregar.
        /// </summary>
        private Utils.TabelaTemporaria TabelaTempProduto { get; set; }
        #endregion

        #region FILTROS

        /// <summary>
        ///   Filtro de 'Filiais'.
        /// </summary>
        public FiltroIn<string[]> Filiais { get; set; }

        /// <summary>
        ///   Filtro de 'Data Inicial' do primeiro período.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataInicialPrimeiroPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Data Final' do primeiro período.
        /// </summary>
        public FiltroMenorOuIgual<DateTime?> DataFinalPrimeiroPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Data Inicial' do segundo período.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataInicialSegundoPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Data Final' do segundo período.
        /// </summary>
        public FiltroMenorOuIgual<DateTime?> DataFinalSegundoPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Data Inicial' do terceiro período.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataInicialTerceiroPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Data Final' do terceiro período.
        /// </summary>
        public FiltroMenorOuIgual<DateTime?> DataFinalTerceiroPeriodo { get; set; }

        /// <summary>
        ///   Filtro de 'Local de Movimentação'.
        /// </summary>
        public FiltroIgual<LocaisDeMovimentacao> LocalDeMovimentacao { get; set; }

        /// <summary>
        ///   Filtro de 'Fornecedores'.
        /// </summary>
        public FiltroIn<int[]> Fornecedores { get; set; }

        /// <summary>
        ///   Filtro de 'Classes'.
        /// </summary>
        public FiltroIn<string[]> Classes { get; set; }

        /// <summary>
        ///   Filtro de 'Compradores'.
        /// </summary>
        public FiltroIn<string[]> Compradores { get; set; }

        /// <summary>
        ///   Filtro de 'Disponibilidades'.
        /// </summary>
        public FiltroIn<int[]> Disponibilidades { get; set; }

        /// <summary>
        ///   Filtro de 'Unidade Das Quantidades'.
        /// </summary>
        public FiltroIgual<int> UnidadeDasQuantidades { get; set; }

        /// <summary>
        ///   Filtro de 'Analisar apenas itens com movimentação?'.
        /// </summary>
        public FiltroIgual<string> AnalisarApenasProdutosComMovimentacao { get; set; }

        /// <summary>
        ///   Filtro de 'Considerar apenas os produtos que participam da sugestão no C.D.?'.
        /// </summary>
        public FiltroIgual<string> ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD { get; set; }

        /// <summary>
        ///   Filtro de 'Centro de distribuição (C.D.)'.
        /// </summary>
        public FiltroIgual<string> CentroDeDistribuicaoCD { get; set; }

        /// <summary>
        ///   Filtro de 'Imprimir a Descrição Detalhada?'.
        /// </summary>
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        /// <summary>
        ///   Filtro de 'Somar as reservas para pedido não faturado à quantidade atual geral do explosivo?'.
        /// </summary>
        public FiltroIgual<string> SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral { get; set; }

        /// <summary>
        ///   Filtro de 'Pasta para gerar a planilha excel do relatório'.
        /// </summary>
        public FiltroIgual<string> PastaParaGerarPlanilhaExcelDoRelatorio { get; set; }

        /// <summary>
        ///   Filtro de 'Imprimir as colunas reserva de orcamento e quantidade de pedidos
        /// </summary>
        public FiltroIgual<string> ImprimirQuantReservaOrcEQuantPedidosFaturados { get; set; }

        #endregion

        #region PARAMETROS

        /// <summary>
        ///   Parametro de 'Período 1'.
        /// </summary>
        [Parametro]
        public string? ParametroPeriodo1 { get; set; }

        /// <summary>
        ///   Parametro de 'Período 2'.
        /// </summary>
        [Parametro]
        public string? ParametroPeriodo2 { get; set; }

        /// <summary>
        ///   Parametro de 'Período 3'.
        /// </summary>
        [Parametro]
        public string? ParametroPeriodo3 { get; set; }

        /// <summary>
        ///   Parametro de 'Filiais'.
        /// </summary>
        [Parametro]
        public string? ParametroFiliais { get; set; }

        /// <summary>
        ///   Parametro de 'Local de Movimentação'.
        /// </summary>
        [Parametro]
        public string? ParametroLocalDeMovimentacao { get; set; }

        /// <summary>
        ///   Parametro de 'Fornecedores'.
        /// </summary>
        [Parametro]
        public string? ParametroFornecedores { get; set; }

        /// <summary>
        ///   Parametro de 'Classes'.
        /// </summary>
        [Parametro]
        public string? ParametroClasses { get; set; }

        /// <summary>
        ///   Parametro de 'Compradores'.
        /// </summary>
        [Parametro]
        public string? ParametroCompradores { get; set; }

        /// <summary>
        ///   Parametro de 'Disponibilidades'.
        /// </summary>
        [Parametro]
        public string? ParametroDisponibilidades { get; set; }

        /// <summary>
        ///   Parametro de 'Unidade Das Quantidades'.
        /// </summary>
        [Parametro]
        public string? ParametroUnidade { get; set; }

        /// <summary>
        ///   Parametro de 'Analisar apenas itens com movimentação?'.
        /// </summary>
        [Parametro]
        public string? ParametroProdutosComMovimentacao { get; set; }

        /// <summary>
        ///   Parametro de 'Considerar apenas os produtos que participam da sugestão no C.D.?'.
        /// </summary>
        [Parametro]
        public string? ParametroConsiderarApenasProdutosQueParticipamDaSugestaoNoCD { get; set; }

        /// <summary>
        ///   Parametro de 'Centro de distribuição (C.D.)'.
        /// </summary>
        [Parametro]
        public string? ParametroCentroDeDistribuicaoCD { get; set; }

        /// <summary>
        ///   Parametro de 'Somar as reservas para pedido não faturado à quantidade atual geral do explosivo?'.
        /// </summary>
        [Parametro]
        public string? ParametroSomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral { get; set; }

        /// <summary>
        ///   Parametro de 'Imprimir as colunas reserva de orcamento e quantidade de pedidos'.
        /// </summary>
        [Parametro]
        public string? ParametroImprimirQuantReservaOrcEQuantPedidosFaturados { get; set; }

        /// <summary>
        ///   Parametro de 'Imprimir a Descrição Detalhada?'.
        /// </summary>
        [Parametro]
        public string? ParametroImprimirDescricaoLonga { get; set; }

        /// <summary>
        ///   Parametro de 'ListaFiliais'.
        /// </summary>
        [Parametro]
        public string? ParametroListaFiliais { get; set; }

        /// <summary>
        ///   Parametro de 'ListaFornecedores'.
        /// </summary>
        [Parametro]
        public string? ParametroListaFornecedores { get; set; }

        /// <summary>
        ///   Parametro de 'ListaClasses'.
        /// </summary>
        [Parametro]
        public string? ParametroListaClasses { get; set; }

        /// <summary>
        ///   Parametro de 'ListaCompradores'.
        /// </summary>
        [Parametro]
        public string? ParametroListaCompradores { get; set; }

        /// <summary>
        ///   Parametro de 'ListaDisponibilidades'.
        /// </summary>
        [Parametro]
        public string? ParametroListaDisponibilidades { get; set; }

        #endregion

        /// <summary>
        /// Decides which branch column is matched against the Filiais filter when sales and returns
        /// are counted; the Description text is what ParametroLocalDeMovimentacao shows.
        /// </summary>
        public enum LocaisDeMovimentacao
        {
            /// <summary>
            /// Value 1; the order and return queries switch to the pickup branch (FILIALRETIRADA)
            /// when this is chosen.
            /// </summary>
            [Description("Filial de Saída")]
            FilialDeSaida = 1,
            /// <summary>
            /// Implicitly 2; the sales-invoice query matches the sale record's branch first when
            /// this is chosen.
            /// </summary>
            [Description("Filial de Venda")]
            FilialDeVenda
        }

        #region VALIDAÇÕES
        /// <summary>
        /// Runs a validation pipeline over the raw filters and, on failure, wraps the pipeline
        /// message in an E000A error; returns true only when every rule passes.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            // The out parameter stays null on success, so callers can test it directly.
            erroSistema = null;

            // The cast throws if the base class holds a filter object of another type, so the null
            // rule below only catches a null object.
            var filtros = (FiltrosGiroDeEstoque)this.Filtros;
            // All six dates are required and each pair is checked with ValidarPeriodo; _Carregar
            // later calls .Value on these dates without a null check, so these rules are what keep
            // that call from failing.
            var navValidacoes = new PipelineValidacoes<FiltrosGiroDeEstoque>(filtros)
                .Adicionar(p => p is not null, "Filtros de entrada inválidos.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicialPrimeiroPeriodo), "Informe a Data Inicial do período 1.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinalPrimeiroPeriodo), "Informe a Data Final do período 1.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicialSegundoPeriodo), "Informe a Data Inicial do período 2.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinalSegundoPeriodo), "Informe a Data Final do período 2.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicialTerceiroPeriodo), "Informe a Data Inicial do período 3.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinalTerceiroPeriodo), "Informe a Data Final do período 3.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicialPrimeiroPeriodo, p.DataFinalPrimeiroPeriodo, false), "Período 1 é inválido.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicialSegundoPeriodo, p.DataFinalSegundoPeriodo, false), "Período 2 é inválido.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicialTerceiroPeriodo, p.DataFinalTerceiroPeriodo, false), "Período 3 é inválido.")
                .Executar();

            // Only a failing pipeline produces an error object; its text comes from the E000A
            // message template.
            if (!navValidacoes.DadosValidos)
            {
                // The pipeline's message replaces the %mensagem placeholder in the template, so
                // the user sees the specific rule that failed inside the generic E000A text.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = navValidacoes.Mensagem!
                    })
                };
            }

            // The same flag that chose whether to build the error is returned, so the return value
            // and erroSistema always agree.
            return navValidacoes.DadosValidos;
        }

        #endregion

        #region INICIALIZAÇÕES
        /// <summary>
        /// Copies each raw filter value into its typed wrapper; the wrappers supply
        /// FiltroPreenchido, Valor and ToSqlWhere, which every later method uses.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            // Same cast as in validation; a different filter type throws here.
            var filtros = (FiltrosGiroDeEstoque)this.Filtros;

            // List filters get the database context, which ToSqlWhere uses when it turns the
            // selection into an SQL condition.
            this.Filiais = new FiltroIn<string[]>(filtros.Filiais, this.dbContext);
            // The date wrappers only hold values; the SQL below does not use their comparison
            // semantics and builds its own range from Valor.
            this.DataInicialPrimeiroPeriodo = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicialPrimeiroPeriodo);
            this.DataFinalPrimeiroPeriodo = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinalPrimeiroPeriodo);
            this.DataInicialSegundoPeriodo = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicialSegundoPeriodo);
            this.DataFinalSegundoPeriodo = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinalSegundoPeriodo);
            this.DataInicialTerceiroPeriodo = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicialTerceiroPeriodo);
            this.DataFinalTerceiroPeriodo = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinalTerceiroPeriodo);
            // The chosen branch mode; when empty, every query falls back to its plain branch
            // column.
            this.LocalDeMovimentacao = new FiltroIgual<LocaisDeMovimentacao>(filtros.LocalDeMovimentacao);
            this.Fornecedores = new FiltroIn<int[]>(filtros.Fornecedores, this.dbContext);
            this.Classes = new FiltroIn<string[]>(filtros.Classes, this.dbContext);
            this.Compradores = new FiltroIn<string[]>(filtros.Compradores, this.dbContext);
            this.Disponibilidades = new FiltroIn<int[]>(filtros.Disponibilidades, this.dbContext);
            // Unit selector used by BuscarProdutos: 2 or 3 pick the product's second or third
            // unit, and any other value picks the base unit.
            this.UnidadeDasQuantidades = new FiltroIgual<int>(filtros.UnidadeDasQuantidades);
            // The yes/no filters below hold strings and are treated as true only when their value
            // is exactly "S".
            this.AnalisarApenasProdutosComMovimentacao = new FiltroIgual<string>(filtros.AnalisarApenasProdutosComMovimentacao);
            this.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD = new FiltroIgual<string>(filtros.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD);
            this.CentroDeDistribuicaoCD = new FiltroIgual<string>(filtros.CentroDeDistribuicaoCD);
            this.ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
            this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral = new FiltroIgual<string>(filtros.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral);
            this.ImprimirQuantReservaOrcEQuantPedidosFaturados = new FiltroIgual<string>(filtros.ImprimirQuantReservaOrcEQuantPedidosFaturados);
        }

        /// <summary>
        /// Fills the [Parametro] properties with human-readable text describing the filters in use;
        /// it reads the wrappers, so it must run after _InicializaFiltros.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // Filiais shows "Todas" when empty and the others show "Não", so a non-empty selection
            // is needed for "Sim"; a filled filter with an empty array still counts as not
            // selected.
            this.ParametroFiliais = this.Filiais.FiltroPreenchido() && this.Filiais.Valor.Any() ? "Sim" : "Todas";
            this.ParametroFornecedores = this.Fornecedores.FiltroPreenchido() && this.Fornecedores.Valor.Any() ? "Sim" : "Não";
            this.ParametroClasses = this.Classes.FiltroPreenchido() && this.Classes.Valor.Any() ? "Sim" : "Não";
            this.ParametroCompradores = this.Compradores.FiltroPreenchido() && this.Compradores.Valor.Any() ? "Sim" : "Não";
            this.ParametroDisponibilidades = this.Disponibilidades.FiltroPreenchido() && this.Disponibilidades.Valor.Any() ? "Sim" : "Não";

            // Each period line becomes "dd/MM/yyyy até dd/MM/yyyy", with "__/__/____" put in place
            // of a missing end; for example, 01/01/2024 and no end gives "01/01/2024 até
            // __/__/____".
            if (FiltroDefinido(DataInicialPrimeiroPeriodo) && FiltroDefinido(DataFinalPrimeiroPeriodo))
            {
                // Both ends present, the normal case once validation has passed.
                ParametroPeriodo1 = $"{DataInicialPrimeiroPeriodo.Valor:dd/MM/yyyy} até {DataFinalPrimeiroPeriodo.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialPrimeiroPeriodo))
            {
                ParametroPeriodo1 = $"{DataInicialPrimeiroPeriodo.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalPrimeiroPeriodo))
            {
                ParametroPeriodo1 = $"__/__/____ até {DataFinalPrimeiroPeriodo.Valor:dd/MM/yyyy}";
            }
            else
            {
                // Neither end given; reachable only if this runs without validation.
                ParametroPeriodo1 = "__/__/____ até __/__/____";
            }

            // Same four-way formatting for period 2.
            if (FiltroDefinido(DataInicialSegundoPeriodo) && FiltroDefinido(DataFinalSegundoPeriodo))
            {
                ParametroPeriodo2 = $"{DataInicialSegundoPeriodo.Valor:dd/MM/yyyy} até {DataFinalSegundoPeriodo.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialSegundoPeriodo))
            {
                ParametroPeriodo2 = $"{DataInicialSegundoPeriodo.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalSegundoPeriodo))
            {
                ParametroPeriodo2 = $"__/__/____ até {DataFinalSegundoPeriodo.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodo2 = "__/__/____ até __/__/____";
            }
            // Same four-way formatting for period 3.
            if (FiltroDefinido(DataInicialTerceiroPeriodo) && FiltroDefinido(DataFinalTerceiroPeriodo))
            {
                ParametroPeriodo3 = $"{DataInicialTerceiroPeriodo.Valor:dd/MM/yyyy} até {DataFinalTerceiroPeriodo.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialTerceiroPeriodo))
            {
                ParametroPeriodo3 = $"{DataInicialTerceiroPeriodo.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalTerceiroPeriodo))
            {
                ParametroPeriodo3 = $"__/__/____ até {DataFinalTerceiroPeriodo.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodo3 = "__/__/____ até __/__/____";
            }

            // Yes/no filters show "Sim" only when filled with "S"; any other value, including
            // empty, shows "Não".
            this.ParametroImprimirDescricaoLonga = this.ImprimirDescricaoLonga.FiltroPreenchido() && this.ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // Shows the enum's Description text, so changing a Description attribute changes the
            // printed parameter.
            this.ParametroLocalDeMovimentacao = this.LocalDeMovimentacao.FiltroPreenchido() ? EnumHelper.GetEnumDescription(this.LocalDeMovimentacao.Valor) : "Não";
            // The unit selector is printed as its raw number, not as the unit name.
            this.ParametroUnidade = this.UnidadeDasQuantidades.FiltroPreenchido() ? this.UnidadeDasQuantidades.Valor.ToString() : "Não";
            this.ParametroProdutosComMovimentacao = this.AnalisarApenasProdutosComMovimentacao.FiltroPreenchido() && this.AnalisarApenasProdutosComMovimentacao.Valor == "S" ? "Sim" : "Não";
            this.ParametroConsiderarApenasProdutosQueParticipamDaSugestaoNoCD = this.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD.FiltroPreenchido() && this.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD.Valor == "S" ? "Sim" : "Não";
            // Shows the centre's name as typed; it is printed even when the "only CD products"
            // flag is off and the centre is not used as a filter.
            this.ParametroCentroDeDistribuicaoCD = this.CentroDeDistribuicaoCD.FiltroPreenchido() ? this.CentroDeDistribuicaoCD.Valor : "Não";
            this.ParametroSomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral = this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.FiltroPreenchido() && this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirQuantReservaOrcEQuantPedidosFaturados = this.ImprimirQuantReservaOrcEQuantPedidosFaturados.FiltroPreenchido() && this.ImprimirQuantReservaOrcEQuantPedidosFaturados.Valor == "S" ? "Sim" : "Não";

            // The branch list is always looked up, even with no selection.
            this.ParametroListaFiliais = Enterprise.Datasets.Lib.MontarListaFiltro.NomesFiliais(this.dbContext, this.Filiais, false);
            // The other lists are looked up only when the matching flag above is "Sim", so their
            // text depends on those flags having been set first in this method.
            this.ParametroListaFornecedores = this.ParametroFornecedores == "Não" ? "Não" : Enterprise.Datasets.Lib.MontarListaFiltro.NomesFornecedores(this.dbContext, this.Fornecedores);
            this.ParametroListaClasses = this.ParametroClasses == "Não" ? "Não" : Enterprise.Datasets.Lib.MontarListaFiltro.NomesClassesProdutos(this.dbContext, this.Classes);
            this.ParametroListaCompradores = this.ParametroCompradores == "Não" ? "Não" : Enterprise.Datasets.Lib.MontarListaFiltro.NomesCompradores(this.dbContext, this.Compradores);
            this.ParametroListaDisponibilidades = this.ParametroDisponibilidades == "Não" ? "Não" : Enterprise.Datasets.Lib.MontarListaFiltro.NomesDisponibilidadesProduto(this.dbContext, this.Disponibilidades);
        }

        #endregion

        #region Carregar
        /// <summary>
        /// Carrega os dados do relatório.
        /// </summary>
        public override ResultadoOperacao<GiroDeEstoqueDataSet> _Carregar()
        {
            // The catch only rethrows; what matters is the finally, which drops the temporary
            // table whether the load works or fails.
            try
            {
                // Reads the company's stock-movement key parameter; when it equals "R", the
                // report's product code is the internal code instead of CODPRO (see the loop
                // below).
                var utilizaQtdeReservaNoCalculo = ObterParametroChaveDeMovimentacaoDoEstoque(this.dbContext, this.ParamOidEmpresa) == "R";
                // Builds the product filter before the table exists, because BuscarProdutos
                // inserts only the products that pass it.
                var filtroProduto = ObterClausulaWhereProduto();
                // Creates and fills TabelaTempProduto; every later query joins it, so it must run
                // before the period loop.
                BuscarProdutos(filtroProduto);
                // Runs once per period; i is written into the column name QUANTPERIODO{i}, so it
                // must stay within 1 to 3, the columns created in BuscarProdutos.
                for (var i = 1; i < 4; i++)
                {
                    // MinValue is only a placeholder; each case of the switch replaces both
                    // values.
                    var periodoInicio = DateTime.MinValue;
                    var periodoFim = DateTime.MinValue;
                    switch(i)
                    {
                        case 1:
                            periodoInicio = DataInicialPrimeiroPeriodo.Valor.Value;
                            // One day is added because the SQL uses a strict "<" on the end; for
                            // example, an end date of 31/01 becomes < 01/02, so sales at any time
                            // on 31/01 are included.
                            periodoFim = DataFinalPrimeiroPeriodo.Valor.Value.AddDays(1);
                            break;
                        case 2:
                            periodoInicio = DataInicialSegundoPeriodo.Valor.Value;
                            periodoFim = DataFinalSegundoPeriodo.Valor.Value.AddDays(1);
                            break;
                        case 3:
                            periodoInicio = DataInicialTerceiroPeriodo.Valor.Value;
                            periodoFim = DataFinalTerceiroPeriodo.Valor.Value.AddDays(1);
                            break;
                    }

                    // The order matters only in that all three steps add to or subtract from the
                    // same running column; sales and pending orders add, returns subtract.
                    SomarQuantidadeNotasVenda(i, periodoInicio, periodoFim, dbContext);
                    SomarQuantidadePedidosVenda(i, periodoInicio, periodoFim, this.dbContext);
                    AbaterQuantidadeDevolucao(i, periodoInicio, periodoFim, this.dbContext);
                }

                // Built after the loop, because the WHERE clause for "only products with movement"
                // relies on which period columns are still NULL.
                var query = MontarQueryFinal();

                // Each row comes back as a column-name to string dictionary, which
                // ObterObjetoGiroDeEstoque converts field by field.
                var list = ExecutarSQL.Dict(query, this.dbContext);

                // Same "S" test that MontarQueryFinal uses to decide whether the not-invoiced
                // columns are real or zero, so the two stay in step.
                bool somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral = this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.FiltroPreenchido() && this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.Valor == "S";
                var giroEstoque = new List<ObjetoGiroEstoque>();
                // Rows keep the query's order, by product class and then description.
                foreach (var item in list)
                {
                    ObjetoGiroEstoque objGiroEstoque = ObterObjetoGiroDeEstoque(giroEstoque, item);

                    // Picks the visible product code from the stock-movement key read at the start
                    // of the load.
                    objGiroEstoque.CodigoProduto = utilizaQtdeReservaNoCalculo ? objGiroEstoque.CodInterno : objGiroEstoque.CodPro;
                    // Not-invoiced reserved order quantities are added to current stock here, on
                    // the raw values; the QuantidadeAtual getters then divide the sum by the
                    // conversion factor.
                    if(somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral)
                    {
                        // Example: QuantAtual 30 and QuantNaoFaturado 6 with a factor of 12 give
                        // QuantidadeAtual (30 + 6) / 12 = 3.
                        objGiroEstoque.QuantAtual += objGiroEstoque.QuantNaoFaturado;
                        objGiroEstoque.QuantAtualGeral += objGiroEstoque.QuantNaoFaturadoGeral;
                    }

                    giroEstoque.Add(objGiroEstoque);
                }

                // Publishes the list as the dataset's result; the list is empty when no product
                // passes the filters.
                this.Dados = giroEstoque;

                return ResultadoOperacao<GiroDeEstoqueDataSet>.Sucesso(this);
            }
            catch(Exception)
            {
                // Rethrows the original exception with its stack trace.
                throw;
            }
            finally
            {
                // Drops the temporary table so it does not linger between report runs.
                this.TabelaTempProduto.ExcluirTabela();
            }
        }

        /// <summary>
        /// Creates the temporary table and inserts one row per product that passes filtroProduto,
        /// with the display unit and the factor used to convert base quantities into that unit.
        /// </summary>
        private void BuscarProdutos(string filtroProduto)
        {
            // A new table object per load; its actual name comes from Nome, which every query
            // reads instead of the requested name.
            TabelaTempProduto = new Utils.TabelaTemporaria();

            // The three period columns are left NULL on insert; a period that never gets a nonzero
            // update stays NULL, which the "only with movement" filter depends on.
            TabelaTempProduto.CriarTabela(
                nomeDesejado: "PRODUTOGIROEST",
                corpoCreate: "CODPRO CHAR(5), DV CHAR(1), UNIDADE CHAR(3), FATORCONVERSAO DECIMAL(15,8), QUANTPERIODO1 DECIMAL(18,3), QUANTPERIODO2 DECIMAL(18,3), QUANTPERIODO3 DECIMAL(18,3)",
                chavePrimaria: "CODPRO, DV",
                dbContext
            );

            // These hold SQL expressions, not values; they are spliced into the INSERT below.
            string unidade = "", fatorConversao = "";

            // Chooses the unit columns from the selector filter; 1 or any other value uses the
            // base unit.
            switch (this.UnidadeDasQuantidades.Valor)
            {
                // Second unit: a blank or NULL UNID2 falls back to UNID1, and a NULL or zero
                // FACONV becomes 1, so the later divisions by FATORCONVERSAO never divide by zero.
                case 2:
                    unidade = "(CASE WHEN PR.UNID2 IS NULL OR PR.UNID2 = '' THEN PR.UNID1 ELSE PR.UNID2 END)";
                    fatorConversao = "(CASE WHEN ISNULL(PR.FACONV,0) = 0 THEN 1 ELSE PR.FACONV END)";
                    break;
                // Third unit, with the same fallbacks using UNID3 and FACONV3.
                case 3:
                    unidade = "(CASE WHEN PR.UNID3 IS NULL OR PR.UNID3 = '' THEN PR.UNID1 ELSE PR.UNID3 END)";
                    fatorConversao = "(CASE WHEN ISNULL(PR.FACONV3,0) = 0 THEN 1 ELSE PR.FACONV3 END)";
                    break;
                // Base unit: the factor is 1, so quantities are reported as stored.
                default:
                    unidade = "PR.UNID1";
                    fatorConversao = "1 ";
                    break;
            }

            // "WHERE 1=1" lets filtroProduto be either empty or a string that starts with " AND ",
            // as ObterClausulaWhereProduto returns it.
            var sql = $@"INSERT INTO {TabelaTempProduto.Nome} (CODPRO, DV, UNIDADE, FATORCONVERSAO)
                        SELECT CODPRO, DV, {unidade}, {fatorConversao}
                        FROM PRODUTOCAD PR
                        WHERE 1=1 {filtroProduto}";

            // Runs the insert; after this the table holds the product set that every later query
            // restricts to.
            ExecutarSQL.Executar(this.dbContext, sql);
        }

        /// <summary>
        /// Maps one result row into an ObjetoGiroEstoque, trimming text fields and converting
        /// numeric columns; each column read here must be present in the SELECT of
        /// MontarQueryFinal.
        /// </summary>
        private ObjetoGiroEstoque ObterObjetoGiroDeEstoque(List<ObjetoGiroEstoque> giroEstoque, Dictionary<string, string> item)
        {
            ObjetoGiroEstoque objetoGiroEstoque;
            // The numeric columns are wrapped in ISNULL in the query, so they convert from a value
            // rather than from a NULL.
            objetoGiroEstoque = new ObjetoGiroEstoque
            {
                ClasseProduto = item["CLASPROD"]?.ToString()?.Trim(),
                NomeClasse = item["NOMECLASSE"]?.ToString()?.Trim(),
                DescricaoDetalhada = item["DESCRDETALHADA"]?.ToString()?.Trim(),
                CodPro = item["CODPRO"],
                CodInterno = item["CODINTERNO"]?.ToString()?.Trim(),
                Descricao = item["DESCRICAO"]?.ToString()?.Trim(),
                CodigoProdutoFabricante = item["CODPROFABRICANTE"]?.ToString()?.Trim(),
                UnidadeDeCompra = item["UNIDCOMPRA"]?.ToString()?.Trim(),
                Unidade = item["UNIDADE"]?.ToString()?.Trim(),
                FatorDeConversao = Convert.ToDecimal(item["FATORCONVERSAO"]) == 0.00M ? 1.00M : Convert.ToDecimal(item["FATORCONVERSAO"]),
                QuantidadePeriodo1 = Convert.ToDecimal(item["QUANTPERIODO1"]),
                QuantidadePeriodo2 = Convert.ToDecimal(item["QUANTPERIODO2"]),
                QuantidadePeriodo3 = Convert.ToDecimal(item["QUANTPERIODO3"]),
                QuantReservDeposito = Convert.ToDecimal(item["QTDERESERVDEP"]),
                QuantAtual = Convert.ToDecimal(item["QTDEATUAL"]),
                QuantAtualGeral = Convert.ToDecimal(item["QTDEATUALGERAL"]),
                QuantidadeCompras = Convert.ToDecimal(item["QTDECOMPRAS"]),
                DataUltimaCompra = string.IsNullOrEmpty(item["DTULTCOMP"]) ? null : Convert.ToDateTime(item["DTULTCOMP"]).ToString("dd/MM/yyyy"),
                PrecoDeCompra = decimal.TryParse(item["PRECOCOMP"]?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal tmp) ? tmp : 0.00M,
                QuantReservOrcamento = Convert.ToDecimal(item["QUANTRESERVAORCAMENTO"]),
                PedidosFaturados = Convert.ToDecimal(item["PEDIDOSFATURADOS"]),
                QuantNaoFaturado = Convert.ToDecimal(item["QTDNAOFATURADO"]),
                QuantNaoFaturadoGeral = Convert.ToDecimal(item["QTDNAOFATURADOGERAL"]),
                QuantidadeEmTransito = Convert.ToDecimal(item["QTDETRANSITO"])
            };
            // The object is returned without being added to the list; _Carregar adds it after
            // adjusting it.
            return objetoGiroEstoque;
        }

        /// <summary>
        /// One report line; the public members are the printed fields and the internal ones hold
        /// raw base-unit values the getters convert.
        /// </summary>
        public class ObjetoGiroEstoque
        {
            #region Propriedades
            /// <summary>
            /// Product class code and its name and long description, from the class table.
            /// </summary>
            public string? ClasseProduto { get; set; }
            public string? NomeClasse { get; set; }
            public string? DescricaoDetalhada { get; set; }
            /// <summary>
            /// Filled by _Carregar from CodInterno or CodPro, not from the row.
            /// </summary>
            public string? CodigoProduto { get; set; }
            public string? Descricao { get; set; }
            public string? CodigoProdutoFabricante { get; set; }
            /// <summary>
            /// Display unit chosen in BuscarProdutos.
            /// </summary>
            public string? Unidade { get; set; }
            /// <summary>
            /// Net period quantities, already converted into the display unit in SQL.
            /// </summary>
            public decimal QuantidadePeriodo1 { get; set; }
            public decimal QuantidadePeriodo2 { get; set; }
            public decimal QuantidadePeriodo3 { get; set; }
            /// <summary>
            /// Deposit reservation in the display unit; for example, 24 reserved with a factor of
            /// 12 gives 2.
            /// </summary>
            public decimal QuantidadeReservadaDeposito { get { return QuantReservDeposito / FatorDeConversao; } }
            /// <summary>
            /// Budget reservation converted the same way; it is zero unless the extra columns are
            /// enabled.
            /// </summary>
            public decimal QuantidadeReservaOrcamento { get { return QuantReservOrcamento / FatorDeConversao; } }
            /// <summary>
            /// Stock in the selected branches, or in all branches when none are selected, converted
            /// into the display unit.
            /// </summary>
            public decimal QuantidadeAtual { get { return QuantAtual / FatorDeConversao; } }
            /// <summary>
            /// Stock across all branches, converted the same way.
            /// </summary>
            public decimal QuantidadeAtualGeral { get { return QuantAtualGeral / FatorDeConversao; } }
            public string? UnidadeDeCompra { get; set; }
            /// <summary>
            /// Already formatted as dd/MM/yyyy, or null when the product has no last-purchase date.
            /// </summary>
            public string? DataUltimaCompra { get; set; }
            /// <summary>
            /// Open purchase-order quantity, converted into the display unit in SQL.
            /// </summary>
            public decimal QuantidadeCompras { get; set; }
            /// <summary>
            /// Purchase price parsed with invariant culture; 0 when the value can't be parsed.
            /// </summary>
            public decimal PrecoDeCompra { get; set; }
            /// <summary>
            /// Not divided by the factor, unlike the reservation getters.
            /// </summary>
            public decimal PedidosFaturados { get; set; }
            /// <summary>
            /// Sum of branch in-transit stock and transit-type orders; zero unless the extra
            /// columns are enabled.
            /// </summary>
            public decimal QuantidadeEmTransito { get; set; }
            #endregion

            #region Internas
            /// <summary>
            /// Raw product code from the row.
            /// </summary>
            internal string? CodPro { get; set; }
            /// <summary>
            /// Internal code, used as the visible code when the stock-movement key is "R".
            /// </summary>
            internal string? CodInterno { get; set; }
            internal decimal QuantReservDeposito { get; set; }
            internal decimal QuantReservOrcamento { get; set; }
            /// <summary>
            /// Raw base-unit stock figures; _Carregar may add the not-invoiced amounts before the
            /// getters read them.
            /// </summary>
            internal decimal QuantAtual { get; set; }
            internal decimal QuantAtualGeral { get; set; }
            /// <summary>
            /// Not-invoiced reserved quantities, zero unless the matching filter is "S".
            /// </summary>
            internal decimal QuantNaoFaturado { get; set; }
            internal decimal QuantNaoFaturadoGeral { get; set; }
            /// <summary>
            /// Never zero: ObterObjetoGiroDeEstoque turns 0 into 1, so the getters above can always
            /// divide.
            /// </summary>
            internal decimal FatorDeConversao { get; set; }
            #endregion
        }

        /// <summary>
        /// Adds to QUANTPERIODO{periodo} the quantity sold on issued, non-cancelled sales invoices
        /// whose sale date falls in [dataInicio, dataFim), divided by each product's factor.
        /// </summary>
        private void SomarQuantidadeNotasVenda(int periodo, DateTime dataInicio, DateTime dataFim, EnterpriseDBContext dbContext)
        {
            // The retail operation code; when it is not empty, invoices with that exact TPO are
            // left out.
            var tpoVarejo = ObterParametroTpoVarejo(dbContext);

            // Stays empty when no branch is selected, so every branch counts.
            string whereFilial = "";
            if (this.Filiais.FiltroPreenchido())
            {
                // In "venda" mode the sale record's branch wins; the invoice branch is used only
                // when the sale record has no branch.
                if (this.LocalDeMovimentacao.FiltroPreenchido() && this.LocalDeMovimentacao.Valor == LocaisDeMovimentacao.FilialDeVenda)
                {
                    whereFilial += $" AND ({this.Filiais.ToSqlWhere("VSC.FILIAL")} OR ((VSC.FILIAL IS NULL OR VSC.FILIAL = '') AND {this.Filiais.ToSqlWhere("NF.FILIAL")})) ";
                }
                else
                {
                    // Other modes match on the invoice's own branch.
                    whereFilial += " AND " + this.Filiais.ToSqlWhere("NF.FILIAL") + " ";
                }
            }

            // Rows in the temporary table that have no nonzero total are not touched, so a period
            // with no sales keeps its current value; ISNULL starts a NULL column at 0. The sale
            // date is the linked sale's DTVEN, or the invoice's DTEMIS when there is no linked
            // sale.
            var sql = $@"UPDATE {TabelaTempProduto.Nome}
                         SET QUANTPERIODO{periodo} = ISNULL(QUANTPERIODO{periodo},0) + V.QUANTVENDNF
                         FROM {TabelaTempProduto.Nome} T
                         JOIN (SELECT INF.CODPRO, SUM(INF.QUANT / TMP.FATORCONVERSAO) QUANTVENDNF
                              FROM NFSAIDACAD NF
                                INNER JOIN ITNFSAICAD INF ON (NF.NUMORD = INF.NUMORD)
                                INNER JOIN {TabelaTempProduto.Nome} TMP ON (TMP.CODPRO = INF.CODPRO)
                                INNER JOIN PRODUTOCAD PR ON (INF.CODPRO = PR.CODPRO)
                                LEFT  JOIN VENDASSCAD VSC ON (NF.NORDVEN = VSC.NUMORD) AND NOT COALESCE(VSC.NUMPED,0) IN (0,7)
                              WHERE NF.ATUALIZ = 1
                              AND NF.EST IN ('1','3')
                              AND NF.FLAGEMIT = 1 AND NF.DTCANCEL IS NULL
                              AND NF.TPO LIKE '2%'
                              AND CASE WHEN VSC.DTVEN IS NOT NULL
                                       THEN VSC.DTVEN
                                       ELSE NF.DTEMIS
                                  END >= {SqlHelper.FormatarDataSql(dataInicio)}
                              AND CASE WHEN VSC.DTVEN IS NOT NULL
                                       THEN VSC.DTVEN
                                       ELSE NF.DTEMIS
                                  END < {SqlHelper.FormatarDataSql(dataFim)}
                             {(!string.IsNullOrEmpty(tpoVarejo) ? $" AND NF.TPO <> '{tpoVarejo.Replace("'", "''")}' " : string.Empty)} {whereFilial}
                             GROUP BY INF.CODPRO) V ON V.CODPRO = T.CODPRO 
                        WHERE V.QUANTVENDNF != 0 ";

            // Runs the update for this period.
            ExecutarSQL.Executar(dbContext, sql);
        }

        /// <summary>
        /// Adds to QUANTPERIODO{periodo} the still-undelivered quantity (QUANT - QUANTENT) of
        /// sales-order items whose sale date is in [dataInicio, dataFim).
        /// </summary>
        private void SomarQuantidadePedidosVenda(int periodo, DateTime dataInicio, DateTime dataFim, EnterpriseDBContext dbContext)
        {
            string whereFilial = "";
            if (this.Filiais.FiltroPreenchido())
            {
                // In "saída" mode the item's pickup branch wins, falling back to the order branch
                // when it is blank; otherwise the order branch is used.
                if (this.LocalDeMovimentacao.FiltroPreenchido() && this.LocalDeMovimentacao.Valor == LocaisDeMovimentacao.FilialDeSaida)
                {
                    whereFilial += $" AND ({this.Filiais.ToSqlWhere("ITC.FILIALRETIRADA")} OR ((ITC.FILIALRETIRADA IS NULL OR ITC.FILIALRETIRADA = '') AND {this.Filiais.ToSqlWhere("PC.FILIAL")}))";
                }
                else
                {
                    whereFilial += " AND " + this.Filiais.ToSqlWhere("PC.FILIAL") + " ";
                }
            }

            // Only orders with SITVEN '2' and items that are not invoiced or only partly delivered
            // count; example: 10 ordered, 4 delivered, factor 2 gives (10 - 4) / 2 = 3.
            var sql = $@"UPDATE {TabelaTempProduto.Nome}
                         SET QUANTPERIODO{periodo} = ISNULL(QUANTPERIODO{periodo},0) + V.QUANTVENDPED
                         FROM {TabelaTempProduto.Nome} T
                         JOIN (SELECT ITC.CODPRO, SUM((ITC.QUANT - ITC.QUANTENT) / TMP.FATORCONVERSAO) QUANTVENDPED
                              FROM PEDICLICAD PC
                                    INNER JOIN ITEMCLICAD ITC ON (ITC.NUMPED = PC.NUMPED AND ITC.FILIAL  = PC.FILIAL)
                                    INNER JOIN {TabelaTempProduto.Nome} TMP ON (TMP.CODPRO = ITC.CODPRO)
                                    INNER JOIN ITEMCLICOMPLEMENTO ICC ON (ICC.NUMPED = ITC.NUMPED AND ICC.RITEM  = ITC.ITEM)
                                    INNER JOIN VENDASSCAD VSC ON (PC.NUMPED = VSC.NUMPED)
                                    INNER JOIN PRODUTOCAD PR ON (ITC.CODPRO = PR.CODPRO)
                                 WHERE PC.SITVEN  = '2'
                                 AND (ITC.SITFAT = '0' OR ITC.QUANTENT < ITC.QUANT)
                                 AND VSC.DTVEN >= {SqlHelper.FormatarDataSql(dataInicio)}
                                 AND VSC.DTVEN < {SqlHelper.FormatarDataSql(dataFim)}
                                 AND PC.TPO LIKE '2%' {whereFilial}
                             GROUP BY ITC.CODPRO) V ON V.CODPRO = T.CODPRO 
                        WHERE V.QUANTVENDPED != 0 ";

            // Runs the update for this period.
            ExecutarSQL.Executar(dbContext, sql);
        }

        /// <summary>
        /// Subtracts from QUANTPERIODO{periodo} the quantities on return entry invoices (TPO
        /// starting with '6') issued in [dataInicio, dataFim), converted by the factor.
        /// </summary>
        private void AbaterQuantidadeDevolucao(int periodo, DateTime dataInicio, DateTime dataFim, EnterpriseDBContext dbContext)
        {
            // With no branch selected, returns from every branch count.
            string whereFilial = "";
            if (this.Filiais.FiltroPreenchido())
            {
                // In "saída" mode the branch is taken from the returned item's pickup branch, then
                // the order branch, then the entry invoice branch, each tried when the one before
                // is blank.
                if (this.LocalDeMovimentacao.FiltroPreenchido() && this.LocalDeMovimentacao.Valor == LocaisDeMovimentacao.FilialDeSaida)
                {
                    whereFilial += $@" AND ({this.Filiais.ToSqlWhere("ICC.FILIALRETIRADA")} OR ((ICC.FILIALRETIRADA IS NULL OR ICC.FILIALRETIRADA = '')
                                       AND {this.Filiais.ToSqlWhere("PCC.FILIAL")} OR ((ICC.FILIAL IS NULL OR ICC.FILIAL = '')
                                       AND {this.Filiais.ToSqlWhere("NFE.FILIAL")}))) ";
                }
                else
                {
                    // Otherwise the order's branch is used, or the entry invoice's branch when the
                    // return has no linked order.
                    whereFilial += $@" AND ({this.Filiais.ToSqlWhere("PCC.FILIAL")} OR ((PCC.FILIAL IS NULL OR PCC.FILIAL = '')
                                       AND {this.Filiais.ToSqlWhere("NFE.FILIAL")})) ";
                }
            }

            // The sale invoice and order joins are LEFT joins, so a return with no linked sale
            // still counts; ISNULL lets a period with only returns go negative from 0.
            var sql = $@"UPDATE {TabelaTempProduto.Nome}
                         SET QUANTPERIODO{periodo} = ISNULL(QUANTPERIODO{periodo},0) - V.QUANTDEV
                         FROM {TabelaTempProduto.Nome} T
                         JOIN (SELECT ITE.CODPRO, SUM(ITE.QUANT / TMP.FATORCONVERSAO) QUANTDEV
                              FROM NFENTRACAD NFE
                                    INNER JOIN ITNFENTCAD ITE ON (NFE.NUMORD = ITE.NUMORD)
                                    INNER JOIN {TabelaTempProduto.Nome} TMP ON (TMP.CODPRO = ITE.CODPRO)
                                    INNER JOIN PRODUTOCAD PR ON (ITE.CODPRO = PR.CODPRO)
                                    LEFT JOIN NFSAIDACAD NFS ON  NFS.NUMORD = ITE.NUMORDDEV
                                    LEFT JOIN ITNFSAICAD ITS ON (ITS.CODPRO = ITE.CODPRO AND ITS.NUMORD = NFS.NUMORD)
                                    LEFT JOIN PEDICLICAD PCC ON (NFS.NUMPED = PCC.NUMPED)
                                    LEFT JOIN ITEMCLICAD ICC ON (PCC.NUMPED = ICC.NUMPED AND PCC.FILIAL = ICC.FILIAL AND ITE.CODPRO = ICC.CODPRO)
                                  WHERE (NFS.ATUALIZ  IS NULL OR NFS.ATUALIZ  = 1)
                                  AND NFE.ATUALIZ  = 1
                                  AND NFE.EST IN ('1','3')
                                  AND (NFS.FLAGEMIT IS NULL OR NFS.FLAGEMIT = 1)
                                  AND NFE.TPO LIKE '6%'
                                  AND NFE.DTCANCEL IS NULL
                                  AND NFE.DTEMIS >= {SqlHelper.FormatarDataSql(dataInicio)}
                                  AND NFE.DTEMIS < {SqlHelper.FormatarDataSql(dataFim)} {whereFilial}
                             GROUP BY ITE.CODPRO) V ON V.CODPRO = T.CODPRO 
                        WHERE V.QUANTDEV != 0 ";

            // Runs the update for this period.
            ExecutarSQL.Executar(dbContext, sql);
        }

        /// <summary>
        /// Builds the final SELECT over the temporary table with product data, period totals and
        /// stock subqueries; optional joins are appended only when their filters are "S".
        /// </summary>
        private string MontarQueryFinal()
        {
            // Long description from the complement table when requested, otherwise the short
            // product description.
            var descricao = this.ImprimirDescricaoLonga.FiltroPreenchido() && this.ImprimirDescricaoLonga.Valor == "S" ? "CP.DESCRICAOLONGA" : "PR.DESCR";
            // One flag turns on three columns at once: budget reservation, invoiced orders and
            // in-transit quantity.
            var sufixoColunaReservaOrcamento = this.ImprimirQuantReservaOrcEQuantPedidosFaturados.FiltroPreenchido() && this.ImprimirQuantReservaOrcEQuantPedidosFaturados.Valor == "S";

            // When the flag is off, these become the literal 0, so the RORC, PFAT and PTRAN
            // aliases they name are not referenced and need not be joined.
            var qtdeReservaOrcamento = sufixoColunaReservaOrcamento ? "ISNULL(RORC.QUANTRESERVAORCAMENTO,0)" : "0";
            var pedidosFaturados = sufixoColunaReservaOrcamento ? "ISNULL(PFAT.PEDIDOSFATURADOS,0)" : "0";
            // In transit is branch stock in transit (EST) plus transit-type orders (PTRAN).
            var qtdeEmTransito = sufixoColunaReservaOrcamento ? "ISNULL(EST.QTDETRANSITO,0) + ISNULL(PTRAN.QTDETRANSITO,0)" : "0";
            var somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral = this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.FiltroPreenchido() && this.SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral.Valor == "S";
            // Same pattern for the not-invoiced columns, which reference NAOFAT only when it is
            // joined below.
            var qtdNaoFaturado = somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral ? "ISNULL(NAOFAT.QTDNAOFATURADO,0)" : "0";
            var qtdNaoFaturadoGeral = somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral ? "ISNULL(NAOFAT.QTDNAOFATURADOGERAL,0)" : "0";
            // A selected branch list narrows purchases, current stock, deposit reservations and
            // the optional subqueries to those branches.
            var filialFiltrada = this.Filiais.FiltroPreenchido();

            // Product, complement and class are inner joins, so a product missing any of them is
            // left out of the report. COMP holds open purchase quantity in the display unit; EST
            // gives QTDEATUALGERAL over all branches and QTDEATUAL over the selected ones; RDEP
            // sums deposit stock whose deposit type (the first character of the deposit code) has
            // ATUALRES 'S'.
            string query = $@"SELECT PR.CODPRO, {descricao} DESCRICAO, PR.CLASPROD,
                            CLS.DESCR NOMECLASSE, CLS.DESCRDETALHADA,
                            PR.CODINTERNO, CP.CODPROFABRICANTE, CP.UNIDCOMPRA,
                            T.UNIDADE, T.FATORCONVERSAO, 
                            PR.DTULTCOMP, PR.PRECOCOMP,
                            ISNULL(T.QUANTPERIODO1,0) QUANTPERIODO1,
                            ISNULL(T.QUANTPERIODO2,0) QUANTPERIODO2,
                            ISNULL(T.QUANTPERIODO3,0) QUANTPERIODO3,
                            ISNULL(COMP.QTDECOMPRAS,0) QTDECOMPRAS,
                            ISNULL(EST.QTDEATUAL,0) QTDEATUAL,
                            ISNULL(EST.QTDEATUALGERAL,0) QTDEATUALGERAL,
                            {qtdNaoFaturado} QTDNAOFATURADO,
                            {qtdNaoFaturadoGeral} QTDNAOFATURADOGERAL,
                            ISNULL(RDEP.QTDERESERVDEP,0) QTDERESERVDEP,
                            {qtdeEmTransito} QTDETRANSITO,
                            {qtdeReservaOrcamento} QUANTRESERVAORCAMENTO,
                            {pedidosFaturados} PEDIDOSFATURADOS
                            
                        FROM {TabelaTempProduto.Nome} T
                         JOIN PRODUTOCAD PR ON PR.CODPRO = T.CODPRO
                         JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = PR.CODPRO
                         JOIN CLASSIFCAD CLS ON CLS.CLASPROD = PR.CLASPROD 

                         LEFT JOIN (SELECT IFC.CODPRO, SUM(((IFC.QUANT - IFC.QUANTREC) * IFC.FACONV)/ TMP.FATORCONVERSAO ) QTDECOMPRAS
                              FROM PEDIFORCAD PFC
                                    INNER JOIN ITEMFORCAD IFC ON (IFC.NUMPED = PFC.NUMPED AND IFC.FILIAL = PFC.FILIAL)
                                    INNER JOIN {TabelaTempProduto.Nome} TMP ON (TMP.CODPRO = IFC.CODPRO)
                                  WHERE IFC.QUANTREC < IFC.QUANT {(filialFiltrada ? " AND " + this.Filiais.ToSqlWhere("PFC.FILIAL") + " " : "")}
                              GROUP BY IFC.CODPRO) COMP ON COMP.CODPRO = PR.CODPRO 

                         LEFT JOIN (SELECT E.CODPRO, SUM(E.QUANT - E.QTDERESERV) QTDEATUALGERAL, {(filialFiltrada ? $@"SUM(CASE WHEN {this.Filiais.ToSqlWhere("E.FILIAL")} THEN E.QUANT - E.QTDERESERV ELSE 0 END) QTDEATUAL,
                                    SUM(CASE WHEN {this.Filiais.ToSqlWhere("E.FILIAL")} AND E.QTDETRANSITO > 0 THEN E.QTDETRANSITO ELSE 0 END) QTDETRANSITO" : @"SUM(E.QUANT - E.QTDERESERV) QTDEATUAL, 
                                    SUM(CASE WHEN E.QTDETRANSITO > 0 THEN E.QTDETRANSITO ELSE 0 END) QTDETRANSITO")} 
                             FROM ITEMFILEST E
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = E.CODPRO
                             WHERE 1=1
                             GROUP BY E.CODPRO) EST ON EST.CODPRO = PR.CODPRO 

                         LEFT JOIN (SELECT ID.CODPRO, SUM(ID.QUANT) QTDERESERVDEP
                            FROM ITEMDEPEST ID
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = ID.CODPRO
                                JOIN TIPODEPCAD TD ON (SUBSTRING(ID.DEPOSITO,1,1) = TD.CODTIPO)
                            WHERE TD.ATUALRES = 'S' {(filialFiltrada ? " AND " + this.Filiais.ToSqlWhere("ID.FILIAL") + " " : "")}
                            GROUP BY ID.CODPRO) RDEP ON RDEP.CODPRO = PR.CODPRO ";
            // Adds the not-invoiced reserved-order join only when the sum option is on, matching
            // the column choice above.
            if (somarReservaPedidoNaoFaturadoAQuantidadeAtualGeral)
            {
                // Counts reserved, not-invoiced remainder on orders with SITVEN '1' that are not
                // of a TPO starting with '9'; the general total covers all branches and the plain
                // one only the selected branches.
                query += $@"

                         LEFT JOIN (SELECT I.CODPRO, SUM(I.QUANT - I.QUANTENT) QTDNAOFATURADOGERAL, {(filialFiltrada ?
                            "SUM(CASE WHEN " + this.Filiais.ToSqlWhere("P.FILIAL") + " THEN I.QUANT - I.QUANTENT ELSE 0 END) QTDNAOFATURADO" :
                            "SUM(I.QUANT - I.QUANTENT) QTDNAOFATURADO")} 
                            FROM PEDICLICAD P
                                JOIN ITEMCLICAD I ON I.NUMPED = P.NUMPED
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = I.CODPRO
                            WHERE (I.QUANT - I.QUANTENT) > 0 
                                AND I.RESERVA = 'S'
                                AND P.SITVEN='1'
                                AND I.SITFAT='0'
                                AND P.TPO NOT LIKE '9%' 
                            GROUP BY I.CODPRO) NAOFAT ON NAOFAT.CODPRO = PR.CODPRO ";
            }
            // Appends the three joins that back the optional columns.
            if (sufixoColunaReservaOrcamento)
            {
                // PTRAN sums reserved, not-invoiced items on TPO '9' orders; RORC sums those on
                // TPO '2' orders whose SITVEN is not '2' or '3'; PFAT sums those on TPO '2' orders
                // with SITVEN '2'.
                query += $@"

                         LEFT JOIN (SELECT I.CODPRO, SUM(I.QUANT) QTDETRANSITO
                            FROM PEDICLICAD P
                                JOIN ITEMCLICAD I ON I.NUMPED = P.NUMPED
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = I.CODPRO
                            WHERE P.TPO LIKE '9%'
                                AND I.SITFAT = 0
                                AND I.RESERVA = 'S' {(filialFiltrada ? " AND " + Filiais.ToSqlWhere("I.FILIAL") + " " : "")}
                            GROUP BY I.CODPRO) PTRAN ON PTRAN.CODPRO = PR.CODPRO

                         LEFT JOIN (SELECT I.CODPRO, SUM(I.QUANT) QUANTRESERVAORCAMENTO
                            FROM PEDICLICAD P
                                JOIN ITEMCLICAD I ON I.NUMPED = P.NUMPED
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = I.CODPRO
                            WHERE P.TPO LIKE '2%'
                                AND P.SITVEN NOT IN ('2', '3')
                                AND I.SITFAT = 0
                                AND I.RESERVA = 'S' {(filialFiltrada ? " AND " + Filiais.ToSqlWhere("I.FILIAL") + " " : "")}
                            GROUP BY I.CODPRO) RORC ON RORC.CODPRO = PR.CODPRO 

                         LEFT JOIN (SELECT I.CODPRO, SUM(I.QUANT) PEDIDOSFATURADOS
                            FROM PEDICLICAD P
                                JOIN ITEMCLICAD I ON I.NUMPED = P.NUMPED
        	                    JOIN {TabelaTempProduto.Nome} TMP ON TMP.CODPRO = I.CODPRO
                            WHERE P.TPO LIKE '2%'
                                AND P.SITVEN = '2'
                                AND I.SITFAT = 0
                                AND I.RESERVA = 'S' {(filialFiltrada ? " AND " + Filiais.ToSqlWhere("I.FILIAL") + " " : "")}
                            GROUP BY I.CODPRO) PFAT ON PFAT.CODPRO = PR.CODPRO ";
            }

            // "Only products with movement" keeps a product if any period column was updated, or
            // it has open purchases or deposit reservations; stock on hand alone does not keep it.
            if (this.AnalisarApenasProdutosComMovimentacao.FiltroPreenchido() && this.AnalisarApenasProdutosComMovimentacao.Valor == "S")
            {
                // IS NOT NULL is used instead of a nonzero test, so a period whose sales and
                // returns cancel to 0 still counts as movement.
                query += Environment.NewLine + @"WHERE (T.QUANTPERIODO1 IS NOT NULL OR T.QUANTPERIODO2 IS NOT NULL OR T.QUANTPERIODO3 IS NOT NULL OR ISNULL(COMP.QTDECOMPRAS,0) != 0 OR ISNULL(RDEP.QTDERESERVDEP,0) != 0) ";
            }

            // The order here is the order of Dados.
            query += Environment.NewLine + @"ORDER BY PR.CLASPROD, DESCRICAO";

            return query;
        }

        /// <summary>
        /// Builds the product conditions for BuscarProdutos as one string prefixed with " AND ", or
        /// an empty string when no product filter applies.
        /// </summary>
        private string ObterClausulaWhereProduto()
        {
            // Each condition is joined with " AND " only when one already exists, so there is
            // never a leading AND before the final prefix.
            string filtroProduto = string.Empty;

            // Supplier, class and buyer filters apply only when filled.
            if (this.Fornecedores.FiltroPreenchido())
            {
                filtroProduto += this.Fornecedores.ToSqlWhere("PR.CODFOR");
            }

            if (this.Classes.FiltroPreenchido())
            {
                filtroProduto += (string.IsNullOrEmpty(filtroProduto) ? "" : " AND ") + this.Classes.ToSqlWhere("PR.CLASPROD");
            }

            if (this.Compradores.FiltroPreenchido())
            {
                filtroProduto += (string.IsNullOrEmpty(filtroProduto) ? "" : " AND ") + this.Compradores.ToSqlWhere("PR.COMPRADOR");
            }

            // Availability uses FiltroDefinido plus a non-null check instead of FiltroPreenchido.
            if (FiltroDefinido(this.Disponibilidades) && this.Disponibilidades.Valor is not null)
            {
                filtroProduto += (string.IsNullOrEmpty(filtroProduto) ? "" : " AND ") + this.Disponibilidades.ToSqlWhere("PR.DISPONIBILIDADE");
            }

            // The CD restriction needs both the yes flag and a filled centre name.
            var consLarga = this.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD.FiltroPreenchido() && this.ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD.Valor == "S";
            if (consLarga && this.CentroDeDistribuicaoCD.FiltroPreenchido())
            {
                // Keeps only products that have a stock row in a branch whose NOME equals the
                // centre value; single quotes in the name are doubled so the literal stays intact.
                filtroProduto +=
                    (string.IsNullOrEmpty(filtroProduto) ? "" : " AND ") +
                    "EXISTS(SELECT 1 FROM ITEMFILEST I\r\n" +
                    "          JOIN FILIALCAD F ON F.FILIAL = I.FILIAL\r\n" +
                    "         WHERE CODPRO = PR.CODPRO AND F.NOME = '" + this.CentroDeDistribuicaoCD.Valor?.Replace("'", "''") + "')";
            }

            // Example: supplier and class filled gives " AND <supplier> AND <class>", which
            // follows "WHERE 1=1" directly.
            filtroProduto = string.IsNullOrEmpty(filtroProduto) ? "" : " AND " + filtroProduto;

            return filtroProduto;
        }

        /// <summary>
        /// Reads the stock-movement key parameter for the company in ParametrosImutaveis; any
        /// missing level of the response gives an empty string, which _Carregar treats as not "R".
        /// </summary>
        private string ObterParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            // Input naming the parameter and the item (company) it belongs to.
            UseCases.Parametro.ObterParametroInput p1 = new()
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = this.ParametrosImutaveis.OidEmpresa,
            };

            // The third argument is passed as true; the response is checked level by level below.
            var respObterParametros = new UseCases.Parametro.ObterParametros().Executar(p1, dbContext, true);
            if (respObterParametros == null || respObterParametros.Resultado == null || respObterParametros.Resultado.Valor == null)
            {
                // Empty string makes the report use CODPRO as the visible code.
                return string.Empty;
            }
            return respObterParametros.Resultado.Valor;
        }

        /// <summary>
        /// Reads the retail operation code parameter with item 1; SomarQuantidadeNotasVenda
        /// excludes invoices with this TPO when it is not empty.
        /// </summary>
        private string ObterParametroTpoVarejo(EnterpriseDBContext dbContext)
        {
            // OidItem is fixed at 1 here, unlike the company lookup above, which uses the company
            // oid.
            UseCases.Parametro.ObterParametroInput p1 = new()
            {
                NomeInterno = VENDAS_EMPRESA.TPOVAREJO,
                OidItem = 1
            };

            // The result is read straight through Resultado.Valor, with none of the null checks
            // done in the stock-movement lookup.
            var resultado = new UseCases.Parametro.ObterParametros().Executar(p1, dbContext, true).Resultado.Valor;
            // Returned as is; a null or empty value means no invoice is excluded.
            return resultado;
        }
        #endregion
    }
}
