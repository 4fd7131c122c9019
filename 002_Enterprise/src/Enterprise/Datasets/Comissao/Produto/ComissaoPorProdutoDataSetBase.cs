/*
 * Builds the data behind a sales-commission report for sellers, grouped by seller and branch, and
 * in some layouts also by status, order or product. The two protected flags ModeloAnalitico and
 * ModeloPorStatus are never assigned in this class, so they stay false unless a derived type sets
 * them. Those flags decide which checks apply, which columns appear, how rows are grouped and how
 * commission percentages are chosen. _ExecutarValidacoes checks the raw filter input.
 * _InicializaFiltros wraps it into filter objects. _InicializaParametros fills the display texts
 * and reads company settings into private state. _CarregarDadosPorModelo then runs three generated
 * SQL queries (orders, sales without an order, returns), and it reads all of that state, so the
 * setup steps must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using GalraRo.Core;
using Enterprise.UseCases.Erros;
using System.ComponentModel;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Confluent.Kafka;
using Enterprise.Utils;

namespace Enterprise.Datasets.Comissao.Produto {
    /// <summary>
    /// Abstract base for the commission-per-product datasets. Derived types choose the layout
    /// through ModeloAnalitico and ModeloPorStatus and then read rows through
    /// _CarregarDadosPorModelo.
    /// </summary>
    public abstract class ComissaoPorProdutoDataSetBase : Dataset<ComissaoPorProdutoDataSetBase> {

        public ComissaoPorProdutoDataSetBase(EnterpriseDBContext dbContext, FiltrosComissaoPorProduto filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis) {
            this.CodigoMenuAcesso = "28";
        }

        /// <summary>
        /// Calls the base parameterless constructor, so no database context, filters or fixed
        /// parameters are passed in; the query-building methods below need a context before they
        /// can run.
        /// </summary>
        public ComissaoPorProdutoDataSetBase() {
        }

        #region Filtros
        /// <summary>
        /// Filter objects built from the raw input in _InicializaFiltros. The SQL builders pass the
        /// list filters to MontarClausulaWhere and call ToSqlWhere on the two date filters.
        /// </summary>
        public FiltroIn<string[]> ListaFiliais { get; set; }
        public FiltroIn<string[]> ListaVendedores { get; set; }
        public FiltroMaiorOuIgual<DateTime> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime> DataFinal { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<string[]> ListaTpOs { get; set; }
        /// <summary>
        /// True only when the input flag is exactly "S". When true, each item's share of the
        /// freight is added to the sale and return values.
        /// </summary>
        public bool ConsiderarFreteNoValorDaVenda { get; set; }
        /// <summary>
        /// Picks the commission column outside the status layout: 1 reads P.ComisVenda and any
        /// other value reads P.ComisReceb. In the status layout it is always 0 and the percentage
        /// comes from the status table.
        /// </summary>
        public FiltroIgual<int> TipoDaComissao { get; set; }
        /// <summary>
        /// Holds a status code from "1" to "5", which picks the product status column: "1" uses
        /// P.Status, and any other code is appended to the name, so "3" uses P.Status3.
        /// </summary>
        public FiltroIgual<string> StatusCalculoComissao { get; set; }
        /// <summary>
        /// When true, cancelled orders and items are also read, which is the only way
        /// ValorCancelamento and ComissaoCancelamento can be non-zero (see ObterInSitVen and
        /// ObterInSitFat).
        /// </summary>
        public bool ExibirCancelamentos { get; set; }
        public bool ExibirOrigemVenda { get; set; }
        /// <summary>
        /// Holds a sort choice from 1 to 4, matching OrdenacaoRelatorioComissaoProduto;
        /// MontarOrderBySqlAnalitico reads it only for the analytic single-statement query.
        /// </summary>
        public int OrdemRelatorio { get; set; }
        /// <summary>
        /// Filled from a company setting. Together with a resolved
        /// VendedorPadraoOrcamentoUnificado, it adds extra UNION ALL blocks that credit the default
        /// seller's orders and returns to item-level sellers, and MontarClausulaWhere then excludes
        /// the default seller from the normal blocks.
        /// </summary>
        private bool UtilizaOrcamentoUnificado { get; set; }
        private bool UtilizaDescricaoLonga { get; set; }
        /// <summary>
        /// Seller code resolved from the company setting in _InicializaParametros. It stays null
        /// when the configured id is not above 7, which turns the unified blocks off.
        /// </summary>
        private string VendedorPadraoOrcamentoUnificado { get; set; }
        /// <summary>
        /// Operation-type hierarchy code read in _InicializaParametros. MontarClausulaWhere
        /// excludes it from the invoice query used for sales without an order.
        /// </summary>
        private string TpOVarejo { get; set; }
        private string FormatoDeSaida { get; set; }
        /// <summary>
        /// Analytic layout: a single combined statement with an ORDER BY, and per-order or
        /// per-product rows instead of per-seller totals.
        /// </summary>
        protected bool ModeloAnalitico { get; set; }
        /// <summary>
        /// Status layout: commission percentages come from the product's status row in StatProCad,
        /// and the status, type and sort validations change.
        /// </summary>
        protected bool ModeloPorStatus { get; set; }
        #endregion Filtros

        #region Parametros 
        /// <summary>
        /// Display texts for the chosen filters, filled in _InicializaParametros; list filters left
        /// empty show "Não".
        /// </summary>
        [Parametro] public string ParametroFilial { get; set; }
        [Parametro] public string ParametroListaFiliais { get; set; }
        [Parametro] public string ParametroPeriodo { get; set; }
        [Parametro] public string ParametroListaVendedores { get; set; }
        [Parametro] public string ParametroListaClientes { get; set; }
        [Parametro] public string ParametroListaTpOs { get; set; }
        [Parametro] public string ParametroConsiderarFreteNoValorDaVenda { get; set; }
        [Parametro] public string ParametroTipoDaComissao { get; set; }
        [Parametro] public string ParametroModeloPorStatus { get; set; }
        [Parametro] public string ParametroOrdemRelatorio { get; set; }
        [Parametro] public string ParametroStatusCalculoComissao { get; set; }
        [Parametro] public string ParametroExibirCancelamentos { get; set; }
        [Parametro] public string ParametroExibirOrigemVenda { get; set; }
        #endregion Parametros

        protected Utils.TabelaTemporaria TabelaComissoesTemp { get; set; }
        /// <summary>
        /// Origin column present? Outside the status layout it is always true; inside it, only when
        /// ExibirOrigemVenda is set. For example, ModeloPorStatus=true with ExibirOrigemVenda=false
        /// gives false.
        /// </summary>
        protected bool MostrarOrigem => !ModeloPorStatus || ExibirOrigemVenda;
        /// <summary>
        /// True only in the status layout with origin shown. In that case MostrarOrigem is also
        /// true, so the PEC join that this percentage needs is always present in the order query.
        /// </summary>
        protected bool UsarPercentualECommerce => ModeloPorStatus && ExibirOrigemVenda;

        protected string ColunaOrigemPedido
        {
            // Outside the status layout, origin is 1 when a Pedido_ECommerce row exists for the
            // order (the LEFT JOIN matched) and 0 otherwise. In the status layout it is the
            // VendaAssistida flag, with a missing row treated as 0. Both forms need the PEC alias,
            // which is joined only when MostrarOrigem holds.
            get => !ModeloPorStatus ? "(CASE WHEN PEC.NumPed IS NULL THEN 0 ELSE 1 END)" : "ISNULL(PEC.VendaAssistida,0)";
        }
        /// <summary>
        /// Checks the raw FiltrosComissaoPorProduto, before it is wrapped, against rules that
        /// depend on the layout. In the status layout a status from "1" to "5", type 0 and sort 1
        /// to 4 are required. Otherwise type must be 1 or 2 and sort must be 0. ModeloPorStatus
        /// must already be set when this runs, because both the rules and the expected-value text
        /// in the messages read it.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            var filtroLocal = (FiltrosComissaoPorProduto)Filtros;
            var result = new PipelineValidacoes<FiltrosComissaoPorProduto>(filtroLocal)
            .Adicionar(x => x != null, "Filtros de entrada inválidos.")
            .Adicionar(x => x.ListaFiliais != null && x.ListaFiliais.Length > 0, "Nenhuma filial foi informada.")
            .Adicionar(x => x.DataInicial != DateTime.MinValue, "Data Inicial é inválida.")
            .Adicionar(x => x.DataFinal != DateTime.MinValue, "Data Final é inválida.")
            .Adicionar(x => Validadores.ValidarPeriodo(x.DataInicial, x.DataFinal), "Data Inicial não pode ser maior que Data Final.")
            .Adicionar(x => x.ListaVendedores != null && x.ListaVendedores.Length > 0, "Nenhum vendedor foi informado.")
            .Adicionar(x => ModeloPorStatus ? !string.IsNullOrWhiteSpace(x.StatusCalculoComissao) : true, "Status não foi informado!")
            .Adicionar(x => ModeloPorStatus ? x.StatusCalculoComissao != null && x.StatusCalculoComissao.IsIn("1","2","3","4","5") : true, "Status é inválido!")
            .Adicionar(x => ModeloPorStatus ? x.TipoDaComissao == (int)0 : x.TipoDaComissao.IsIn((byte)1, (byte)2),
                "Tipo da Comissão é inválido! [Esperado: " + (ModeloPorStatus ? "0" : "1 ou 2") + "]")
            .Adicionar(x => ModeloPorStatus ? x.OrdemRelatorio.IsIn((int)1, (int)2, (int)3, (int)4) : x.OrdemRelatorio == (int)0,
                "Ordenação é inválida! [Esperado: " + (ModeloPorStatus ? "1, 2, 3 ou 4" : "0") + "]")
            .Executar();

            // On failure, builds error E000A, whose text comes from ObterMensagemErro with the
            // pipeline message put in place of %mensagem. The return value mirrors DadosValidos.
            if (!result.DadosValidos)
            {
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", result.Mensagem } })
                };
            }

            return result.DadosValidos;
        }
        /// <summary>
        /// Wraps the raw filters into the typed filter objects the SQL builders use and normalises
        /// the scalar options. It reads ModeloPorStatus, so the layout flags must be set first.
        /// </summary>
        protected override void _InicializaFiltros() {

            var filtrosPorClasse = (FiltrosComissaoPorProduto)Filtros;

            this.ListaFiliais = new FiltroIn<string[]>(filtrosPorClasse.ListaFiliais, dbContext);
            this.ListaVendedores = new FiltroIn<string[]>(filtrosPorClasse.ListaVendedores, dbContext);
            this.DataInicial = new FiltroMaiorOuIgual<DateTime>(filtrosPorClasse.DataInicial);
            this.DataFinal = new FiltroMenorOuIgual<DateTime>(filtrosPorClasse.DataFinal);
            this.ListaClientes = new FiltroIn<int[]>(filtrosPorClasse.ListaClientes, dbContext);
            this.ListaTpOs = new FiltroIn<string[]>(filtrosPorClasse.ListaTpOs, dbContext);
            // Exact comparison: "S" gives true, while "s", "N" or null all give false. The same
            // rule applies to the two flags below.
            this.ConsiderarFreteNoValorDaVenda = filtrosPorClasse.ConsiderarFreteNoValorDaVenda == "S";
            // Outside the status layout, an input type of 2 stays 2 and anything other than 1 or 2
            // becomes 1, so 3 becomes 1. In the status layout the value is always 0.
            this.TipoDaComissao = new FiltroIgual<int>(!ModeloPorStatus ? (filtrosPorClasse.TipoDaComissao.IsIn((byte)1, (byte)2) ? filtrosPorClasse.TipoDaComissao : 1) : 0);
            this.StatusCalculoComissao = new FiltroIgual<string>(filtrosPorClasse.StatusCalculoComissao);
            this.ExibirCancelamentos = filtrosPorClasse.ExibirCancelamentos == "S";
            this.ExibirOrigemVenda = filtrosPorClasse.ExibirOrigemVenda == "S";
            // Status layout with sort 3 keeps 3, and with 0 it becomes 1. Outside the status
            // layout it is always 1, even though validation required 0 there, so the sort label
            // always resolves to a defined enum item.
            this.OrdemRelatorio = ModeloPorStatus && filtrosPorClasse.OrdemRelatorio > 0 ?  filtrosPorClasse.OrdemRelatorio : 1;
            // Null-conditional: when no output format was selected, the result is null rather than
            // an exception.
            this.FormatoDeSaida = filtrosPorClasse.FormatoSaidaSelecionado?.Nome;
        }

        /// <summary>
        /// Fills the display parameters from the wrapped filters and loads the company settings
        /// that the SQL builders read: unified budget, long product description, default seller and
        /// the retail operation type. It needs the filters from _InicializaFiltros.
        /// </summary>
        protected override void _InicializaParametros() {

            // One branch shows its NOME from FILIALCAD, and several branches show "Múltipla
            // seleção". With no branch filter, ParametroFilial is not assigned at all.
            if (this.ListaFiliais.FiltroPreenchido() && this.ListaFiliais.Valor.Length == 1) {
                this.ParametroFilial = ExecutarSQL.ObterColuna<string>("NOME", "FILIALCAD", "FILIAL", this.ListaFiliais.Valor[0], dbContext);
            } else if (this.ListaFiliais.FiltroPreenchido() && this.ListaFiliais.Valor.Length > 1) {
                this.ParametroFilial = "Múltipla seleção";
            }

            this.ParametroListaFiliais = (!this.ListaFiliais.FiltroPreenchido()) ? "Não" : MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false);
            this.ParametroPeriodo = _MontarParametroPeriodo(this.DataInicial, this.DataFinal);
            this.ParametroListaVendedores = (!this.ListaVendedores.FiltroPreenchido()) ? "Não" : MontarListaFiltro.NomesVendedores(dbContext, this.ListaVendedores);
            this.ParametroListaClientes = (!this.ListaClientes.FiltroPreenchido()) ? "Não" : MontarListaFiltro.NomesPessoas(dbContext, this.ListaClientes);
            this.ParametroListaTpOs = (!this.ListaTpOs.FiltroPreenchido()) ? "Não" : MontarListaFiltro.NomesTpOs(dbContext, this.ListaTpOs);
            this.ParametroConsiderarFreteNoValorDaVenda = _MontarParametroSimNao(this.ConsiderarFreteNoValorDaVenda);
            this.ParametroExibirCancelamentos = _MontarParametroSimNao(this.ExibirCancelamentos);
            this.ParametroExibirOrigemVenda = _MontarParametroSimNao(this.ExibirOrigemVenda);
            this.ParametroTipoDaComissao = TipoDaComissao.FiltroPreenchido() ? TipoDaComissao.Valor.ToString() : "";
            this.ParametroStatusCalculoComissao = StatusCalculoComissao.FiltroPreenchido() ? StatusCalculoComissao.Valor : "";
            // Casts the stored sort number to the enum and shows its Description; for example, 2
            // shows "Venda Líquida".
            this.ParametroOrdemRelatorio = EnumHelper.GetDescricaoItem((OrdenacaoRelatorioComissaoProduto)OrdemRelatorio);

            // This setting is upper-cased before comparing, so "s" also turns it on; the
            // long-description setting below accepts only "S".
            UtilizaOrcamentoUnificado = this.ObterParametroEmpresa("ORCAMENTO_CONTROLA_VENDEDOR_SETORES", dbContext).ToUpper() == "S";
            UtilizaDescricaoLonga = this.ObterParametroEmpresa(Utils.Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS, dbContext) == "S";
            var vendedorPadraoOrcamento = StringExtensions.ToInt32(this.ObterParametroEmpresa("UNIFICACAO_ORCAMENTO_VENDEDOR_PADRAO", dbContext));

            // Only a converted id above 7 is looked up, as the CODVEND of the VENDEDOCAD row whose
            // RPESSOA matches it; otherwise the default seller stays null.
            if(vendedorPadraoOrcamento > 7)
            {
                VendedorPadraoOrcamentoUnificado = ExecutarSQL.ObterColuna<string>("CODVEND", "VENDEDOCAD", "RPESSOA", vendedorPadraoOrcamento, dbContext);
            }

            // Read with OidItem 1, not the company OID used by ObterParametroEmpresa. As with the
            // seller, only an id above 7 is turned into a TPO hierarchy number.
            var TpOVarejoId = StringExtensions.ToInt32(new ObterParametros().Executar(new ObterParametroInput() { NomeInterno = "TPOVAREJO", OidItem = 1 }, dbContext, true).RBang().Valor);
            if (TpOVarejoId > 7)
            {
                TpOVarejo = ExecutarSQL.ObterColuna<string>("HIERARQUIANUMERO", "TPO", "OID", TpOVarejoId, dbContext);
            }
        }

        /// <summary>
        /// Runs the three source queries for sale orders, invoices without an order, and returns.
        /// In the analytic layout they are joined into one statement with UNION ALL and a final
        /// ORDER BY, so every SELECT must produce the same columns in the same order, and the ORDER
        /// BY uses the column aliases of the first SELECT. Otherwise three reads are concatenated,
        /// orders first, then sales without orders, then returns, with no sorting.
        /// </summary>
        protected List<T> _CarregarDadosPorModelo<T>() where T : class, new()
        {
            if (ModeloAnalitico)
            {
                string sql = this.ObterSqlPedidos();
                sql += Environment.NewLine + "UNION ALL" + Environment.NewLine + this.ObterSqlVendaSemPedido();
                sql += Environment.NewLine + "UNION ALL" + Environment.NewLine + this.ObterSqlDevolucoes();
                sql += this.MontarOrderBySqlAnalitico();

                var dados = ExecutarSQL.ReadAsObject<T>(sql, dbContext);

                return dados;
            }
            else
            {
                var dadosPedidos = ExecutarSQL.ReadAsObject<T>(this.ObterSqlPedidos(), dbContext);
                var dadosVendasManuais = ExecutarSQL.ReadAsObject<T>(this.ObterSqlVendaSemPedido(), dbContext);
                var dadosDevolucoes = ExecutarSQL.ReadAsObject<T>(this.ObterSqlDevolucoes(), dbContext);

                // AddRange extends the order list in place and returns that same list.
                dadosPedidos.AddRange(dadosVendasManuais);
                dadosPedidos.AddRange(dadosDevolucoes);

                return dadosPedidos;
            }
        }

        /// <summary>
        /// Builds the sales-from-orders SELECT. An inner query V1 groups item values per order,
        /// item situation, seller, status, commission percentage, origin and cancellation date. The
        /// outer query totals those rows per groupBy, splitting them into sales and cancellations.
        /// When the company unifies budgets and has a default seller, a second SELECT is added with
        /// UNION ALL.
        /// </summary>
        private string ObterSqlPedidos()
        {
            // Scales each item's gross value by the order's discount. For example, with
            // Preco*Quant = 100, ValPed 190, Desconto 10 and no freight, other expenses or
            // financial surcharge, the divisor is 200 and the item counts 100*(1-10/200) = 95. The
            // optional part adds the item's share of the freight: with a product base of 200 and
            // FreteOrc 20, that is +10. The text contains SUMs, so it is only valid inside the
            // grouped inner query.
            var valorNotaSql = "SUM(D.Preco*D.Quant*(1 - ABS(M.Desconto)/(M.ValPed + M.Desconto - M.FreteOrc - M.OUTRASDESPESASINCLUSAS - ISNULL(PCC.AcrescimoFinanceiro,0))))" +
              (ConsiderarFreteNoValorDaVenda ? 
              " + SUM((((D.Preco*D.Quant)/((M.ValPed+M.Desconto-ISNULL(PCC.AcrescimoFinanceiro,0))-M.FreteOrc - M.OUTRASDESPESASINCLUSAS) )*M.FreteOrc))" :
              "");

            // Empty outside the status layout; otherwise P.Status or P.Status2 to P.Status5, as
            // described at StatusCalculoComissao.
            var colunaStatus = ModeloPorStatus ? "P.Status" + (StatusCalculoComissao.Valor == "1" ? "" : StatusCalculoComissao.Valor) : "";
            var mostrarOrigem = MostrarOrigem;

            // The e-commerce case picks PercComissaoECommerce for assisted sales. It relies on the
            // PEC join that MostrarOrigem guarantees.
            var colunaComissao = UsarPercentualECommerce ? 
                "(CASE WHEN PEC.VendaAssistida = 1 THEN S.PercComissaoECommerce ELSE S.PercComissao END)" :
                ModeloPorStatus ? 
                "S.PercComissao" : 
                TipoDaComissao.Valor == 1 ? "P.ComisVenda" : "P.ComisReceb";

            // Adds conditions for order items only: orders numbered above 7, items with
            // NumPedFilial 0, priced items, and the item and order situations allowed by
            // ExibirCancelamentos.
            var whereItemPedido = $@"{this.MontarClausulaWhere("PED", false)}{Environment.NewLine}AND M.NumPed > 7 
                AND D.NumPedFilial = 0 
                AND D.Preco > 0 
                AND D.SitFat in {this.ObterInSitFat()}
                AND M.SitVen in {this.ObterInSitVen()}";

            // Both date filters are rendered against V1 columns, so inside the outer SELECT they
            // test each grouped row's cancellation date and order date.
            var whereDataCancelamentoPeriodo = DataInicial.ToSqlWhere("V1.DataCancelamento") + " AND " + DataFinal.ToSqlWhere("V1.DataCancelamento");
            var whereDataPedidoPeriodo = DataInicial.ToSqlWhere("V1.DtPedido") + " AND " + DataFinal.ToSqlWhere("V1.DtPedido");
            // Product columns appear only when both flags are set, meaning analytic rows per
            // status and product.
            var exibirProduto = ModeloAnalitico && ModeloPorStatus;

            // Must list every non-aggregated column of the outer SELECT, built below under the
            // same conditions. The unified block reuses it so both branches group alike.
            System.Text.StringBuilder groupBy = new System.Text.StringBuilder();
            groupBy.Append("V1.CodVend, RTRIM(Ve.Nome), V1.Filial");

            if (ModeloPorStatus)
            {
                groupBy.Append(", V1.CodStatus, RTRIM(S.Descricao), V1.PercComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                groupBy.Append(", V1.NumPed, V1.DtPedido");
            }

            if (exibirProduto)
            {
                groupBy.Append(", V1.CodPro, ");
                groupBy.Append(UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)");
            }

            if (mostrarOrigem)
            {
                groupBy.Append(", V1.VendaAssistida");
            }

            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            // The column order built here must match ObterSqlVendaSemPedido and
            // ObterSqlDevolucoes, because in the analytic layout they are combined by position.
            sql.Append("SELECT V1.CodVend CodigoVendedor, RTRIM(Ve.Nome) NomeVendedor, V1.Filial CodigoFilial");

            if (ModeloPorStatus)
            {
                sql.Append(", V1.CodStatus CodigoStatus, RTRIM(S.Descricao) DescricaoStatus, V1.PercComissao PercentualComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                sql.Append(", V1.NumPed, V1.DtPedido Data, 0 NumOrd, '' NumNota");
            }

            if (exibirProduto)
            {
                sql.Append(", V1.CodPro CodigoProduto, ");
                sql.Append((UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)") + " DescricaoProduto");
            }

            if (mostrarOrigem)
            {
                sql.Append(", V1.VendaAssistida VendaAssistida");
            }

            // A cancelled item (SitFat 2) is counted as a sale unless its order date falls outside
            // the period. It is counted as a cancellation when it has no cancellation date or when
            // that date falls in the period. Any other item is always a sale. For example, an item
            // cancelled in the period from an order dated before the period adds 0 to sales and
            // its value to cancellations. ValorDescICMS is guarded so that a zero waived ICMS or a
            // zero value gives 0 instead of dividing by zero.
            sql.Append($@",
                    SUM(ROUND(CASE WHEN V1.SitFat = 2 AND (V1.DtPedido IS NOT NULL AND NOT ({whereDataPedidoPeriodo})) THEN 0 ELSE (V1.ValorVendaBase - V1.ValorDescICMS) END,2)) ValorVenda,
                    SUM(ROUND(CASE WHEN V1.SitFat = 2 AND (V1.DtPedido IS NOT NULL AND NOT ({whereDataPedidoPeriodo})) THEN 0 ELSE (V1.ValorVendaBase - V1.ValorDescICMS)*V1.PercComissao/100 END,2)) ComissaoVenda,
                    SUM(ROUND(CASE WHEN V1.SitFat = 2 AND (V1.DataCancelamento IS NULL OR ({whereDataCancelamentoPeriodo})) THEN (V1.ValorVendaBase - V1.ValorDescICMS) ELSE 0 END,2)) ValorCancelamento,
                    SUM(ROUND(CASE WHEN V1.SitFat = 2 AND (V1.DataCancelamento IS NULL OR ({whereDataCancelamentoPeriodo})) THEN (V1.ValorVendaBase - V1.ValorDescICMS)*V1.PercComissao/100 ELSE 0 END,2)) ComissaoCancelamento,
                    0 ValorDevolucao,
                    0 ComissaoDevolucao
                    FROM (SELECT M.NumPed, M.DtPedido, M.SitVen, D.SitFat, M.CodVend, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, ISNULL(PCC.ValorIcmsDispensado,0) ValorIcmsDispensado, 
                            {colunaComissao} PercComissao, {(exibirProduto ? "P.CodPro, " : "")} {(mostrarOrigem ? ColunaOrigemPedido + " VendaAssistida, " : "")}
		                    (CASE WHEN DCC.DataCancelamento IS NOT NULL THEN DCC.DataCancelamento ELSE IC.DataCancelamento END) DataCancelamento, 
		                    {valorNotaSql} AS ValorVendaBase, M.Filial, 
                            (CASE WHEN ISNULL(PCC.ValorIcmsDispensado,0) = 0 OR ({valorNotaSql}) = 0 THEN 0 ELSE ({valorNotaSql}) * (ISNULL(PCC.ValorIcmsDispensado,0) / ({valorNotaSql})) END) ValorDescICMS
		                    FROM PediCliCad M 
			                    JOIN VendasSCad V ON (V.NumPed = M.NumPed) 
			                    JOIN ItemCliCad D ON (M.NumPed = D.NumPed) 
			                    JOIN ProdutoCad P ON (D.CodPro = P.Codpro) 
			                    JOIN ComplementoProduto CP ON (D.CodPro = Cp.Codpro) 
			                    JOIN PediCliComplemento PCC ON (M.NumPed = PCC.NumPed AND ISNULL(PCC.VendaEspecial,0) <> 1) 
			                    JOIN ItemCliComplemento DCC ON (M.NumPed = DCC.NumPed and D.Item = DCC.rItem)
                                JOIN VendedoCad Ve ON Ve.CodVend = M.CodVend 
			                    LEFT JOIN ItemCancelado IC ON (D.numped = IC.numped and d.item = ic.ritemcli)");

            // Joined inside V1 on the chosen product status column, because S.PercComissao is read
            // there as the commission percentage.
            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
            }

            // LEFT JOIN, so orders without an e-commerce row stay in the result with origin 0.
            if (mostrarOrigem)
            {
                sql.Append(Environment.NewLine + "	LEFT JOIN Pedido_ECommerce PEC ON PEC.NumPed = M.NumPed");
            }

            // The inner GROUP BY must repeat every non-aggregated inner expression, including the
            // commission column and the origin expression, or the statement fails.
            sql.Append($@"
		                    WHERE {whereItemPedido}
		                    GROUP BY M.NumPed, M.DtPedido, M.SitVen, D.SitFat, M.CodVend, ISNULL(PCC.ValorIcmsDispensado,0){(ModeloPorStatus ? ", " + colunaStatus : "")}, 
                            M.Filial, {colunaComissao}, {(exibirProduto ? "P.CodPro, " : "")} {(mostrarOrigem ? ColunaOrigemPedido + ", " : "")}
		                    (CASE WHEN DCC.DataCancelamento IS NOT NULL THEN DCC.DataCancelamento ELSE IC.DataCancelamento END)) V1
                     JOIN VendedoCad Ve ON Ve.CodVend = V1.CodVend");

            // Re-joined outside V1 because the inner aliases are out of scope there; these joins
            // supply the status description and the product description.
            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = V1.CodStatus");
            }

            if (exibirProduto) {
                sql.Append(Environment.NewLine + "	JOIN ProdutoCad P ON P.CodPro = V1.CodPro");
            }

            if (exibirProduto && UtilizaDescricaoLonga) {
                sql.Append(Environment.NewLine + "	JOIN ComplementoProduto CP ON CP.CodPro = V1.CodPro");
            }

            sql.Append(Environment.NewLine + "GROUP BY " + groupBy);;

            // The unified branch rebuilds the WHERE with unified=true, which drops the seller-list
            // filter and the default-seller exclusion. It then keeps only orders whose header
            // seller is the default seller (apostrophes doubled for the literal) and credits each
            // item to its own D.CodVend. Cancellation columns are fixed at 0.
            if (UtilizaOrcamentoUnificado && !string.IsNullOrWhiteSpace(VendedorPadraoOrcamentoUnificado))
            {
                whereItemPedido = $@"{this.MontarClausulaWhere("PED", true)}
                    AND M.CodVend = '{VendedorPadraoOrcamentoUnificado.Replace("'", "''")}' 
			        AND V.NumPed > 7 
			        AND D.NumPedFilial = 0
			        AND D.Preco > 0 ";

                // The value is taken from the item's original order (PDO, found through
                // ItemOriginal) as
                // Preco*Quant*(1+(freight-discount)/(ValPed+discount-freight-other expenses)).
                // Without freight the freight term is empty, leaving a unary minus. For example,
                // an item of 100 from an original order with ValPed 190 and discount 10 gives
                // 100*(1-10/200) = 95. Origin is fixed at 0 here.
                sql.Append(@$"
{Environment.NewLine}UNION ALL
                    SELECT V1.CodVend CodigoVendedor, RTRIM(Ve.Nome) NomeVendedor, V1.Filial CodigoFilial{(ModeloPorStatus ? ", V1.CodStatus CodigoStatus, RTRIM(S.Descricao) DescricaoStatus, V1.PercComissao PercentualComissao" : "")}{(ModeloAnalitico && !ModeloPorStatus ? ", V1.NumPed, V1.DtPedido Data, 0 NumOrd, '' NumNota" : "")}{(exibirProduto ? ", V1.CodPro CodigoProduto, " + (UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)") + " DescricaoProduto" : "")}{(mostrarOrigem ? ", V1.VendaAssistida VendaAssistida" : "")},
                    SUM(ROUND(V1.ValorVenda,2)) ValorVenda,
                    SUM(ROUND(V1.ValorVenda*V1.PercComissao/100,2)) ComissaoVenda,
                    0 ValorCancelamento,
                    0 ComissaoCancelamento,
                    0 ValorDevolucao,
                    0 ComissaoDevolucao
                    FROM (SELECT M.NumPed, M.DtPedido, M.SitVen, D.SitFat, D.CodVend, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, ISNULL(PCC.ValorIcmsDispensado,0) ValorIcmsDispensado, 
                            {colunaComissao} PercComissao, M.Filial, {(exibirProduto ? "P.CodPro, " : "")} {(mostrarOrigem ? "0 VendaAssistida, " : "")}
		                    SUM(D.Preco*D.Quant*(1 + ({(ConsiderarFreteNoValorDaVenda ? "ISNULL(PDO.FreteOrc,0)" : "")}-ISNULL(PDO.Desconto,0))/(ISNULL(PDO.ValPed,0) + 
                                ISNULL(PDO.Desconto,0)-ISNULL(PDO.FreteOrc,0) - M.OUTRASDESPESASINCLUSAS))) ValorVenda
                        FROM PediCliCad M 
			                JOIN VendasSCad V ON (V.NumPed = M.NumPed) 
			                JOIN PediCliComplemento PCC ON (M.NumPed = PCC.NumPed) 
			                JOIN ItemCliCad D ON (M.NumPed = D.NumPed) 
			                JOIN ItemCliComplemento DCC ON (M.NumPed = DCC.NumPed and D.Item = DCC.rItem)
			                JOIN ProdutoCad P ON (D.CodPro = P.Codpro) 
                            JOIN VendedoCad Ve ON Ve.CodVend = D.CodVend 
                            LEFT JOIN ItemClicad ICO ON ICO.Item = DCC.ItemOriginal
                            LEFT JOIN PediCliCad PDO ON PDO.NumPed = ICO.NumPed");

                if (ModeloPorStatus)
                {
                    sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
                }

                // Joined only when the e-commerce percentage is used, since that is the only
                // expression in this branch that reads PEC.
                if (UsarPercentualECommerce)
                {
                    sql.Append(Environment.NewLine + "	LEFT JOIN Pedido_ECommerce PEC ON PEC.NumPed = M.NumPed");
                }

                sql.Append($@"{Environment.NewLine}WHERE {whereItemPedido}
                        GROUP BY M.NumPed, M.DtPedido, M.SitVen, D.SitFat, D.CodVend, ISNULL(PCC.ValorIcmsDispensado,0), {(ModeloPorStatus ? colunaStatus + ", " : "")}
                            M.Filial, {colunaComissao}{(exibirProduto ? ", P.CodPro" : "")}) V1
                     JOIN VendedoCad Ve ON Ve.CodVend = V1.CodVend");

                if (ModeloPorStatus)
                {
                    sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = V1.CodStatus");
                }

                if (exibirProduto)
                {
                    sql.Append(Environment.NewLine + "	JOIN ProdutoCad P ON P.CodPro = V1.CodPro");
                }

                if (exibirProduto && UtilizaDescricaoLonga)
                {
                    sql.Append(Environment.NewLine + "	JOIN ComplementoProduto CP ON CP.CodPro = V1.CodPro");
                }

                sql.Append(Environment.NewLine + "GROUP BY " + groupBy);
            }

            return sql.ToString();
        }

        /// <summary>
        /// Builds the SELECT for sales made by invoice without a regular order. Its rows come from
        /// NFSaidaCad invoices whose VendasSCad order number is at most 7, the complement of the
        /// &gt; 7 condition in ObterSqlPedidos. The structure is an inner per-invoice V1 and an
        /// outer total per groupBy, and it yields only sale columns, with cancellations and returns
        /// at 0.
        /// </summary>
        private string ObterSqlVendaSemPedido()
        {
            // Starts with " + " so it is appended after the inner SUM. Freight is shared by the
            // item's value: item 100, product base 200 and ValFrete 20 add 10. A zero base adds 0.
            var valorNotaSql = ConsiderarFreteNoValorDaVenda ? 
                " + SUM(CASE WHEN ((M.ValContab + M.Desconto - M.ValFrete) = 0) THEN 0 ELSE ((D.Preco*D.Quant)/((M.ValContab+M.Desconto)-M.ValFrete))*M.ValFrete END)" :
                "";

            var colunaStatus = ModeloPorStatus ? "P.Status" + (StatusCalculoComissao.Valor == "1" ? "" : StatusCalculoComissao.Valor) : "";
            var mostrarOrigem = MostrarOrigem;
            var colunaComissao = ModeloPorStatus ? "S.PercComissao" : TipoDaComissao.Valor == 1 ? "P.ComisVenda" : "P.ComisReceb";
            var exibirProduto = ModeloAnalitico && ModeloPorStatus;

            System.Text.StringBuilder groupBy = new System.Text.StringBuilder();
            groupBy.Append("V1.CodVend, RTRIM(Ve.Nome), V1.Filial");

            if (ModeloPorStatus)
            {
                groupBy.Append(", V1.CodStatus, RTRIM(S.Descricao), V1.PercComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                // Order numbers 0 and 7 are grouped and shown as 0, so invoices carrying either
                // value fall into one group per invoice.
                groupBy.Append(", (CASE WHEN V1.NumPed IN (0,7) THEN 0 ELSE V1.NumPed END), V1.Data, V1.NumOrd");
            }

            if (exibirProduto)
            {
                groupBy.Append(", V1.CodPro, ");
                groupBy.Append(UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)");
            }

            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append("SELECT V1.CodVend CodigoVendedor, RTRIM(Ve.Nome) NomeVendedor, V1.Filial CodigoFilial");

            if (ModeloPorStatus)
            {
                sql.Append(", V1.CodStatus CodigoStatus, RTRIM(S.Descricao) DescricaoStatus, V1.PercComissao PercentualComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                // The note column is the literal 'Venda sem pedido', and the date is the invoice's
                // issue date.
                sql.Append(", (CASE WHEN V1.NumPed IN (0,7) THEN 0 ELSE V1.NumPed END) NumPed, V1.Data Data, V1.NumOrd, 'Venda sem pedido' NumNota");
            }

            if (exibirProduto)
            {
                sql.Append(", V1.CodPro CodigoProduto, ");
                sql.Append((UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)") + " DescricaoProduto");
            }

            if (mostrarOrigem)
            {
                // Origin is always 0 for invoice sales, so there is no need to join e-commerce
                // data.
                sql.Append(", 0 VendaAssistida");
            }
                
            // Discount factor: item 100, ValContab 190, discount 10, no freight or other expenses
            // gives 100*(1-10/200) = 95. When the divisor is 0, the item counts 0.
            sql.Append($@",
                    SUM(ROUND(V1.ValorVenda,2)) ValorVenda,
                    SUM(ROUND(V1.ValorVenda*V1.PercComissao/100,2)) ComissaoVenda,
                    0 ValorCancelamento,
                    0 ComissaoCancelamento,
                    0 ValorDevolucao,
                    0 ComissaoDevolucao
                    FROM (SELECT M.NumPed, V.NumOrd, M.DtEmis Data, M.CodVend, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, 
                            {colunaComissao} PercComissao, M.Filial, {(exibirProduto ? "D.CodPro, " : "")}
		                    (SUM(D.Preco*D.Quant*(CASE WHEN ((M.ValContab + M.Desconto - M.ValFrete - M.OUTRASDESPESASINCLUSAS) = 0) THEN 0 
                    		  ELSE (1 - ABS(M.Desconto)/(M.ValContab + M.Desconto - M.ValFrete - M.OUTRASDESPESASINCLUSAS)) END)) {valorNotaSql}) AS ValorVenda
		                    FROM VendassCad V
                             JOIN NFSaidaCad M ON M.NordVen = V.NumOrd
                             JOIN VendedoCad Ve ON Ve.CodVend = M.CodVend
                             JOIN ItNfSaiCad D ON D.NumOrd = M.NumOrd
                             JOIN ProdutoCad P ON P.CodPro = D.CodPro");

            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
            }

            sql.Append($@"
		                    WHERE {this.MontarClausulaWhere("NF", false)}{Environment.NewLine}AND D.Preco > 0 
                AND V.NumPed <= 7 
                AND M.Atualiz = 1 
                AND M.DtCancel IS NULL 
		                    GROUP BY M.NumPed, V.NumOrd, M.DtEmis, M.CodVend{(ModeloPorStatus ? ", " + colunaStatus : "")}, M.Filial, {colunaComissao}{(exibirProduto ? ", D.CodPro" : "")}) V1
                     JOIN VendedoCad Ve ON Ve.CodVend = V1.CodVend");

            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = V1.CodStatus");
            }

            if (exibirProduto) {
                sql.Append(Environment.NewLine + "	JOIN ProdutoCad P ON P.CodPro = V1.CodPro");
            }

            if (exibirProduto && UtilizaDescricaoLonga) {
                sql.Append(Environment.NewLine + "	JOIN ComplementoProduto CP ON CP.CodPro = V1.CodPro");
            }

            sql.Append(Environment.NewLine + "GROUP BY " + groupBy);

            return sql.ToString();
        }

        /// <summary>
        /// Builds the SELECT for returns, read from incoming invoices NFEntraCad whose operation
        /// type starts with 6. The inner V1 combines two branches: returns with a seller on the
        /// header, and returns with a blank header seller but a seller on the item. Only the return
        /// columns are filled, and the unified block adds default-seller returns credited to the
        /// original order item's seller.
        /// </summary>
        private string ObterSqlDevolucoes()
        {
            var valorNotaSql = ConsiderarFreteNoValorDaVenda ?
                " + SUM(CASE WHEN ((M.ValContab + M.Desconto - M.ValFrete) = 0) THEN 0 ELSE ((D.Preco*D.Quant)/((M.ValContab+M.Desconto)-M.ValFrete))*M.ValFrete END)" :
                "";

            var colunaStatus = ModeloPorStatus ? "P.Status" + (StatusCalculoComissao.Valor == "1" ? "" : StatusCalculoComissao.Valor) : "";
            var mostrarOrigem = MostrarOrigem;
            var colunaComissao = ModeloPorStatus ? "S.PercComissao" : TipoDaComissao.Valor == 1 ? "P.ComisVenda" : "P.ComisReceb";
            // Used only in the unified returns branch, where PEC is joined through the original
            // order PDO.
            var colunaComissaoECommerce = UsarPercentualECommerce ? 
                "(CASE WHEN PEC.VendaAssistida = 1 THEN S.PercComissaoECommerce ELSE S.PercComissao END)" : 
                ModeloPorStatus ? 
                "S.PercComissao" : 
                TipoDaComissao.Valor == 1 ? "P.ComisVenda" : "P.ComisReceb";
            var exibirProduto = ModeloAnalitico && ModeloPorStatus;

            System.Text.StringBuilder groupBy = new System.Text.StringBuilder();
            groupBy.Append("V1.CodVend, RTRIM(Ve.Nome), V1.Filial");

            if (ModeloPorStatus)
            {
                groupBy.Append(", V1.CodStatus, RTRIM(S.Descricao), V1.PercComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                // In the analytic layout each return invoice becomes a row, keyed by entry number,
                // note number and issue date; the order number is shown as 0.
                groupBy.Append(", V1.NumOrd, RTRIM(V1.NumNota), V1.Data");
            }

            if (exibirProduto)
            {
                groupBy.Append(", V1.CodPro, ");
                groupBy.Append(UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)");
            }

            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append("SELECT V1.CodVend CodigoVendedor, RTRIM(Ve.Nome) NomeVendedor, V1.Filial CodigoFilial");

            if (ModeloPorStatus)
            {
                sql.Append(", V1.CodStatus CodigoStatus, RTRIM(S.Descricao) DescricaoStatus, V1.PercComissao PercentualComissao");
            }

            if (ModeloAnalitico && !ModeloPorStatus)
            {
                sql.Append(", 0 NumPed, V1.Data, V1.NumOrd, RTRIM(V1.NumNota) NumNota");
            }

            if (exibirProduto)
            {
                sql.Append(", V1.CodPro CodigoProduto, ");
                sql.Append((UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)") + " DescricaoProduto");
            }

            if (mostrarOrigem)
            {
                sql.Append(", 0 VendaAssistida");
            }

            var whereItemDevolucao = this.MontarClausulaWhere("DEV", false);

            sql.Append($@",
                    0 ValorVenda,
                    0 ComissaoVenda,
                    0 ValorCancelamento,
                    0 ComissaoCancelamento,
                    SUM(ROUND(V1.ValorDevolucao,2)) ValorDevolucao,
                    SUM(ROUND(V1.ValorDevolucao*V1.PercComissao/100,2)) ComissaoDevolucao
                    FROM (SELECT M.NumOrd, M.NumNota, M.DtEmis Data, M.CodVend, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, 
                            {colunaComissao} PercComissao, M.Filial, {(exibirProduto ? "D.CodPro, " : "")}
		                    (SUM(D.PrecoTotal*(CASE WHEN ((M.ValContab + M.Desconto - M.ValFrete) = 0) THEN 0 
                                ELSE (1 - ABS(M.Desconto)/(M.ValContab + M.Desconto - M.ValFrete)) END)) {valorNotaSql}) AS ValorDevolucao
		                    FROM NFEntraCad M 
                             JOIN ItNfEntCad D ON D.NumOrd = M.NumOrd
                             JOIN VendedoCad Ve ON Ve.CodVend = M.CodVend
                             JOIN ProdutoCad P ON P.CodPro = D.CodPro");

            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
            }

            // The first branch takes returns whose header has a seller. The second branch below
            // takes only returns with a blank header seller and a non-blank item seller, so no
            // return is read by both.
            sql.Append($@"
		                    WHERE {whereItemDevolucao}
                            AND M.CodVend != ''
		                    GROUP BY M.NumOrd, M.NumNota, M.DtEmis, M.CodVend{(ModeloPorStatus ? ", " + colunaStatus : "")}, M.Filial, {colunaComissao}{(exibirProduto ? ", D.CodPro" : "")}
                        UNION ALL
                        SELECT M.NumOrd, M.NumNota, M.DtEmis Data, D.CodVend, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, 
                            {colunaComissao} PercComissao, M.Filial, {(exibirProduto ? "D.CodPro, " : "")}
		                    (SUM(D.PrecoTotal*(CASE WHEN ((M.ValContab + M.Desconto - M.ValFrete) = 0) THEN 0 
                                ELSE (1 - ABS(M.Desconto)/(M.ValContab + M.Desconto - M.ValFrete)) END)) {valorNotaSql}) AS ValorDevolucao
		                    FROM NFEntraCad M 
                             JOIN ItNfEntCad D ON D.NumOrd = M.NumOrd
                             JOIN VendedoCad Ve ON Ve.CodVend = D.CodVend
                             JOIN ProdutoCad P ON P.CodPro = D.CodPro");

            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
            }

            // Passes D.CodVend so the seller-list filter tests the item's seller in this branch.
            sql.Append($@"
		                    WHERE {this.MontarClausulaWhere("DEV", false, "D.CodVend")}
                            AND M.CodVend = ''
                            AND D.CodVend != ''
		                    GROUP BY M.NumOrd, M.NumNota, M.DtEmis, D.CodVend{(ModeloPorStatus ? ", " + colunaStatus : "")}, M.Filial, {colunaComissao}{(exibirProduto ? ", D.CodPro" : "")}");

            // Closes the inner UNION ALL as V1 and re-joins seller, status and product names
            // outside it.
            sql.Append(@") V1
                     JOIN VendedoCad Ve ON Ve.CodVend = V1.CodVend");

            if (ModeloPorStatus)
            {
                sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = V1.CodStatus");
            }

            if (exibirProduto) {
                sql.Append(Environment.NewLine + "	JOIN ProdutoCad P ON P.CodPro = V1.CodPro");
            }

            if (exibirProduto && UtilizaDescricaoLonga) {
                sql.Append(Environment.NewLine + "	JOIN ComplementoProduto CP ON CP.CodPro = V1.CodPro");
            }

                sql.Append(Environment.NewLine + "GROUP BY " + groupBy);

            // The unified returns branch keeps returns where either the item or the header seller
            // is the default seller. It adds further conditions through the PD and IC aliases,
            // which exist only in this branch: operation type 6, the original sale order's SitVen
            // '2', and its item's SitFat 0 or 1.
            if (UtilizaOrcamentoUnificado && !string.IsNullOrWhiteSpace(VendedorPadraoOrcamentoUnificado))
            {
                whereItemDevolucao = this.MontarClausulaWhere("DEV", true) + $@"
                    AND (D.CodVend  = '{VendedorPadraoOrcamentoUnificado.Replace("'", "''")}' OR  M.CodVend  = '{VendedorPadraoOrcamentoUnificado.Replace("'", "''")}') 
			        AND M.TPO like '6%' 
			        AND PD.SitVen = '2' 
			        AND IC.SitFat IN (0, 1) ";

                // A return is traced through D.NumOrdDev to the outgoing invoice NFS, its order PD
                // and that order's item IC with the same product. The row is credited to
                // IC.CodVend when the returned item carried the default seller, and to D.CodVend
                // otherwise. The value is (Quant*Preco - original
                // discount)*(1+(freight-discount)/(ValPed+discount-freight)).
                sql.Append(@$"
{Environment.NewLine}UNION ALL
                    SELECT V1.CodVend CodigoVendedor, RTRIM(Ve.Nome) NomeVendedor, V1.Filial CodigoFilial{(ModeloPorStatus ? ", V1.CodStatus CodigoStatus, RTRIM(S.Descricao) DescricaoStatus, V1.PercComissao PercentualComissao" : "")}{(ModeloAnalitico && !ModeloPorStatus ? ", 0 NumPed, V1.Data, V1.NumOrd, RTRIM(V1.NumNota) NumNota" : "")}{(exibirProduto ? ", V1.CodPro CodigoProduto, " + (UtilizaDescricaoLonga ? "CP.DescricaoLonga" : "RTRIM(P.Descr)") + " DescricaoProduto" : "")}{(mostrarOrigem ? ", 0 VendaAssistida" : "")},
                    0 ValorVenda,
                    0 ComissaoVenda,
                    0 ValorCancelamento,
                    0 ComissaoCancelamento,
                    SUM(ROUND(V1.ValorDevolucao,2)) ValorDevolucao,
                    SUM(ROUND(V1.ValorDevolucao*V1.PercComissao/100,2)) ComissaoDevolucao
                    FROM (SELECT Ve.CodVend, M.NumOrd, M.NumNota, M.DtEmis Data, {(ModeloPorStatus ? colunaStatus : "''")} CodStatus, 
                            {colunaComissaoECommerce} PercComissao, M.Filial, {(exibirProduto ? "D.CodPro, " : "")}
		                    SUM(((D.Quant * D.Preco) - ISNULL(PDO.Desconto,0))*( 1 + ({(ConsiderarFreteNoValorDaVenda ? "ISNULL(PDO.FreteOrc,0)" : "")}-ISNULL(PDO.Desconto,0))/( + ISNULL(PDO.ValPed,0)+ISNULL(PDO.Desconto,0)-ISNULL(PDO.FreteOrc,0)))) ValorDevolucao
                        FROM NFEntraCad M
                         JOIN ItNfEntCad D ON D.NumOrd = M.NumOrd
                         JOIN ProdutoCad P ON P.CodPro = D.CodPro
                         JOIN NfSaidaCad NFS ON NFS.NumOrd = D.NumOrdDev
                         JOIN PediCliCad PD ON PD.NumPed = NFS.NumPed
                         JOIN ItemClicad IC ON IC.NumPed = PD.NumPed AND IC.Filial = PD.Filial AND IC.CodPro = D.CodPro
                         JOIN ItemCliComplemento IT ON IT.rItem = IC.Item
                         JOIN VendedoCad Ve ON Ve.CodVend  = (CASE WHEN D.CodVend = '{VendedorPadraoOrcamentoUnificado.Replace("'", "''")}' THEN IC.CodVend ELSE D.CodVend END)
                         LEFT JOIN ItemClicad ICO ON ICO.Item = IT.ItemOriginal
                         LEFT JOIN PediCliCad PDO ON PDO.NumPed = ICO.NumPed");

                if (ModeloPorStatus)
                {
                    sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = " + colunaStatus);
                }

                if (UsarPercentualECommerce)
                {
                    sql.Append(Environment.NewLine + " LEFT JOIN Pedido_ECommerce PEC ON PEC.NumPed = PDO.NumPed");
                }

                sql.Append($@"{Environment.NewLine}WHERE {whereItemDevolucao}
                        GROUP BY Ve.CodVend, M.NumOrd, M.NumNota, M.DtEmis{(ModeloPorStatus ? ", " + colunaStatus : "")}, M.Filial, {colunaComissaoECommerce}{(exibirProduto ? ", D.CodPro" : "")}");

                sql.Append(@" ) V1
                     JOIN VendedoCad Ve ON Ve.CodVend = V1.CodVend");

                if (ModeloPorStatus)
                {
                    sql.Append(Environment.NewLine + "	JOIN StatProCad S ON S.Codigo = V1.CodStatus");
                }

                if (exibirProduto)
                {
                    sql.Append(Environment.NewLine + "	JOIN ProdutoCad P ON P.CodPro = V1.CodPro");
                }

                if (exibirProduto && UtilizaDescricaoLonga)
                {
                    sql.Append(Environment.NewLine + "	JOIN ComplementoProduto CP ON CP.CodPro = V1.CodPro");
                }

                sql.Append(Environment.NewLine + "GROUP BY " + groupBy);
            }

            return sql.ToString();
        }

        /// <summary>
        /// Builds the shared WHERE text. tipoSelect "DEV" selects returns, "NF" selects invoices
        /// without order, and any other value, such as "PED", selects orders. Callers must have
        /// aliases M and Ve in scope, plus V when not in NF or DEV mode. The first condition has no
        /// AND; every later one adds its own.
        /// </summary>
        private string MontarClausulaWhere(string tipoSelect, bool unificado = false, string colunaVendedor = "M.CodVend")
        {
            var isNota = tipoSelect == "NF";
            var isDevolucao = tipoSelect == "DEV";
            var sql = new SqlTextBuilder(desativarParametros: true);
            // Returns need operation types starting with 6, and every other mode needs types
            // starting with 2.
            sql.Adicionar($"M.TPO like '{(isDevolucao ? "6" : "2")}%'");
            // The date column depends on the mode: issue date for NF, arrival date for DEV, and
            // the sale date of V for orders.
            sql.AdicionarAndCondicaoPeriodo(isNota ? "M.DTEMIS" : (isDevolucao ? "M.DtCheg" : "V.DtVen"), this.DataInicial, this.DataFinal);
            sql.AdicionarAndCondicao("M.FILIAL", ListaFiliais);
            sql.AdicionarAndCondicao("M.TPO", ListaTpOs);
            sql.AdicionarAndCondicao(isDevolucao ? "M.CODFOR" : "M.CODCLIE", ListaClientes);
            
            if (!unificado)
            {
                // In unified mode the seller list is not applied, because sellers there are
                // derived from items, not chosen by the filter.
                sql.AdicionarAndCondicao(colunaVendedor, ListaVendedores);
            }

            if (!unificado && UtilizaOrcamentoUnificado)
            {
                // Outside unified mode, the default seller is excluded whenever the company
                // unifies budgets, so that seller's documents are counted only through the unified
                // blocks.
                sql.AdicionarAndCondicao("Ve.CODVEND", VendedorPadraoOrcamentoUnificado, CondicaoFiltro.DIFERENTE);
            }

            if(ModeloPorStatus) {
                // The status layout keeps only sellers whose TipoComi is 'P'.
                sql.Adicionar("AND Ve.TipoComi = 'P'");
            }

            if(isNota) {
                sql.AdicionarAndCondicao("M.TPO", TpOVarejo, CondicaoFiltro.DIFERENTE);
            }

            // Invoices and returns must be posted (Atualiz = 1) and not cancelled.
            if (isNota || isDevolucao) {
                sql.Adicionar("AND M.Atualiz = 1 ")
                    .Adicionar("AND M.DtCancel IS NULL");
            }

            return sql.Texto;
        }

        /// <summary>
        /// Builds the ORDER BY for the analytic statement from the output aliases; every sort
        /// starts with seller name and code and ends with branch. For example, sort 2 in the status
        /// layout with origin gives "NomeVendedor, CodigoVendedor, ValorVenda, DescricaoStatus,
        /// CodigoStatus, VendaAssistida, CodigoFilial". A value outside 1 to 4 sorts by seller and
        /// branch only.
        /// </summary>
        private string MontarOrderBySqlAnalitico()
        {
            var colunaOrdenacao = "NomeVendedor, CodigoVendedor";

            if(OrdemRelatorio == 1)
            {
                 colunaOrdenacao += ModeloPorStatus ? ", DescricaoStatus, CodigoStatus" : "";
            }
            else if(OrdemRelatorio == 2)
            {
                colunaOrdenacao += ", ValorVenda" + (ModeloPorStatus ? ", DescricaoStatus, CodigoStatus" : "");
            }
            else if(OrdemRelatorio == 4)
            {
                colunaOrdenacao += ", ValorDevolucao" + (ModeloPorStatus ? ", DescricaoStatus, CodigoStatus" : "");
            }
            else if(OrdemRelatorio == 3)
            {
                colunaOrdenacao += ", ComissaoVenda" + (ModeloPorStatus ? ", DescricaoStatus, CodigoStatus" : "");
            }


            if(MostrarOrigem)
            {
                colunaOrdenacao += ", VendaAssistida";
            }

            colunaOrdenacao += ", CodigoFilial";

            return Environment.NewLine + "ORDER BY " + colunaOrdenacao;
        }

        /// <summary>
        /// Reads a company-level setting for the current company's OID and returns its Valor text.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput() { NomeInterno = nomeInterno, OidItem = ParametrosImutaveis.OidEmpresa };
            return new ObterParametros().Executar(input, dbContext, true).RBang().Valor;
        }

        /// <summary>
        /// Without cancellations only SitVen '2' orders are read; with them '3' is added.
        /// </summary>
        protected string ObterInSitVen()
        {
            return !ExibirCancelamentos ? "('2')" : "('2', '3')";
        }
        /// <summary>
        /// SitFat 2 items enter only when cancellations are shown; those are the items that the
        /// CASE expressions in ObterSqlPedidos count as cancellations.
        /// </summary>
        protected string ObterInSitFat()
        {
             return !ExibirCancelamentos ? "(0, 1)" : "(0, 1, 2)";
        }

        /// <summary>
        /// Values 1 to 4 match the sort validation, the MontarOrderBySqlAnalitico branches and the
        /// ParametroOrdemRelatorio label.
        /// </summary>
        protected enum OrdenacaoRelatorioComissaoProduto
        {
            [Description("Ordem Alfabética")] OrdemAlfabetica = 1,
            [Description("Venda Líquida")] VendaLiquida = 2,
            [Description("Comissão")] Comissao = 3,
            [Description("Devoluções")] Devolucoes = 4,
        }
    
        /// <summary>
        /// Offers sort options only in the status layout; otherwise it returns null.
        /// </summary>
        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            if (ModeloPorStatus)
            {
                return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioComissaoProduto>();
            }

            return null;
        }
    }
}
