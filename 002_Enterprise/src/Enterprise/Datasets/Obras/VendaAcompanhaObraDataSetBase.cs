/*
 * Builds a sales report dataset over order tables filtered by branch, seller, customer, order
 * period, work link and work status. Incoming filters are validated in _ExecutarValidacoes,
 * wrapped as filter objects in _InicializaFiltros, and turned into readable parameter texts in
 * _InicializaParametros. _InicializaParametros reads the filter properties and sets
 * PermiteFreteExpedicao, which the per-item SQL reads, so both must run before
 * _CarregarDadosPorModelo. That method assembles a SQL Server query, either one grouped row per
 * order or one row per item depending on ModeloAnalitico, runs it, fills the grouping keys in C#
 * and maps each record to the caller's model type.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Erros;
using Enterprise.Utils.Mapper;
using Enterprise.Validacoes;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Obras
{
    /// <summary>
    /// Abstract, so a derived class chooses the row layout through ModeloAnalitico and then calls
    /// _CarregarDadosPorModelo&lt;T&gt; with its own model type.
    /// </summary>
    public abstract class VendaAcompanhaObraDataSetBase : Dataset<VendaAcompanhaObraDataSetBase>
    {
        /// <summary>
        /// Gross value of one item row, with nulls counted as zero: quant 3 and preco 10 give 30.
        /// It is the weight for every proportional split and the gross part of PrecoTotal.
        /// </summary>
        private const string BaseItem = "(ISNULL(IP.quant, 0) * ISNULL(IP.preco, 0))";

        public VendaAcompanhaObraDataSetBase(EnterpriseDBContext dbContext, FiltrosVendaAcompanhaObra filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            // Access menu code and JSON output are set only by this constructor; the parameterless
            // one leaves them unset.
            this.CodigoMenuAcesso = "35";
            this.SerializarFormato = FormatoSerializacao.Json;
        }

        public VendaAcompanhaObraDataSetBase()
        {
        }

        #region Filtros
        public FiltroIn<int[]> ListaFiliais { get; set; }
        public FiltroIn<int[]> ListaVendedores { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<int[]> ListaStatusObra { get; set; }

        public FiltroPeriodo PeriodoPedido { get; set; }

        public OpcoesSituacaoVendaObra Situacao { get; set; }

        /// <summary>
        /// Holds an OrdenacaoRelatorioVendaAcompanhaObra value as an int; an input of 0 or less is
        /// stored as 1. Grouping keys, their labels and ORDER BY are all chosen from it.
        /// </summary>
        public int OrdemRelatorio { get; set; }

        private string FormatoDeSaida { get; set; }

        /// <summary>
        /// When true, the query returns one row per item with product columns and no GROUP BY. When
        /// false, it returns one aggregated row per order.
        /// </summary>
        protected bool ModeloAnalitico { get; set; } = false;

        /// <summary>
        /// Set from a branch parameter in _InicializaParametros. When true, items with delivery
        /// type 'E' share in the freight split as well as those with 'F'.
        /// </summary>
        protected bool PermiteFreteExpedicao { get; set; } = false;
        #endregion

        #region Parâmetros
        [Parametro]
        public string ParametroFilial { get; set; }

        [Parametro]
        public string ParametroListaFiliais { get; set; }

        [Parametro]
        public string ParametroListaVendedores { get; set; }

        [Parametro]
        public string ParametroListaClientes { get; set; }

        [Parametro]
        public string ParametroListaStatusObra { get; set; }

        [Parametro]
        public string ParametroPeriodoPedido { get; set; }

        [Parametro]
        public string ParametroSituacao { get; set; }

        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }
        #endregion

        /// <summary>
        /// Each rule pairs a predicate with its message. On failure the pipeline message is wrapped
        /// into error E000A; on success erroSistema stays null. An OrdemRelatorio of 0 passes here
        /// because _InicializaFiltros maps it to 1. At least one date is required, and the date
        /// check passes false as its third argument.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            FiltrosVendaAcompanhaObra f = (FiltrosVendaAcompanhaObra)this.Filtros;

            ResultadoValidacao<FiltrosVendaAcompanhaObra> validacao = new PipelineValidacoes<FiltrosVendaAcompanhaObra>(f)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaFiliais), "ListaFiliais possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaVendedores), "ListaVendedores possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaClientes), "ListaClientes possui OID inválido.")
                .Adicionar(p => p.DataInicial.PossuiValor() || p.DataFinal.PossuiValor(), "É obrigatório informar período.")
                .Adicionar( p => Validadores.ValidarPeriodo(p.DataInicial, p.DataFinal, false), "Data Inicial não pode ser maior que Data Final.")
                .Adicionar(p => Enum.IsDefined(typeof(OpcoesSituacaoVendaObra), p.Situacao), p => $"Situação é inválida [{p.Situacao}]!")
                .Adicionar(p => TodosStatusObraExistem(p.ListaStatusObra), "Um ou mais status de obra informados não existem.")
                .Adicionar(p => p.OrdemRelatorio == 0 || Enum.IsDefined(typeof(OrdenacaoRelatorioVendaAcompanhaObra), p.OrdemRelatorio), p => $"Ordem do relatório é inválida [{p.OrdemRelatorio}]!")
                .Executar();

            if (!validacao.DadosValidos)
            {
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                };
            }
            return validacao.DadosValidos;
        }

        /// <summary>
        /// A null or empty list means no status filter, so it passes. Ids are made distinct before
        /// counting: for [3, 3, 5] where only status 3 exists, the count is 1 against 2 distinct
        /// ids, so the result is false.
        /// </summary>
        private bool TodosStatusObraExistem(int[] listaStatusObra)
        {
            if (listaStatusObra == null || listaStatusObra.Length == 0) return true;
            var ids = listaStatusObra.Distinct().ToList();
            var qtdEncontrada = dbContext.StatusObras
                .Count(s => s.Id.HasValue && ids.Contains(s.Id.Value));
            return qtdEncontrada == ids.Count;
        }

        protected override void _InicializaFiltros()
        {
            // The raw filter arrays are wrapped here. Parameter building and every SQL clause read
            // these properties, so this must run first.
            FiltrosVendaAcompanhaObra f = (FiltrosVendaAcompanhaObra)this.Filtros;

            this.ListaFiliais = new FiltroIn<int[]>(f.ListaFiliais, this.dbContext);
            this.ListaVendedores = new FiltroIn<int[]>(f.ListaVendedores, this.dbContext);
            this.ListaClientes = new FiltroIn<int[]>(f.ListaClientes, this.dbContext);
            this.ListaStatusObra = new FiltroIn<int[]>(f.ListaStatusObra, this.dbContext);

            this.PeriodoPedido = new FiltroPeriodo(f.DataInicial, f.DataFinal);

            this.Situacao = EnumHelper.GetEnumFromID<OpcoesSituacaoVendaObra>(f.Situacao) ?? OpcoesSituacaoVendaObra.Todos;
            this.OrdemRelatorio = f.OrdemRelatorio > 0 ? f.OrdemRelatorio : 1;
            this.FormatoDeSaida = f.FormatoSaidaSelecionado?.Nome;
        }

        protected override void _InicializaParametros()
        {
            // One branch shows its name, several show "Múltipla seleção", and none shows "Não".
            if (this.ListaFiliais.FiltroPreenchido() && this.ListaFiliais.Valor.Length == 1)
            {
                this.ParametroFilial = ExecutarSQL.ObterNome(this.ListaFiliais.Valor[0], this.dbContext);
            }
            else if (this.ListaFiliais.FiltroPreenchido() && this.ListaFiliais.Valor.Length > 1)
            {
                this.ParametroFilial = "Múltipla seleção";
            }
            else
            {
                this.ParametroFilial = "Não";
            }

            this.ParametroListaFiliais = this._MontarParametroString(MontarListaFiltro.NomesFiliais(this.dbContext, this.ListaFiliais), "Não");
            this.ParametroListaVendedores = this._MontarParametroString(MontarListaFiltro.NomesPessoas(this.dbContext, this.ListaVendedores), "Não");
            this.ParametroListaClientes = this._MontarParametroString(MontarListaFiltro.NomesPessoas(this.dbContext, this.ListaClientes), "Não");
            this.ParametroListaStatusObra = this._MontarParametroString(this.MontarListaNomesStatusObra(), "Não");
            this.ParametroPeriodoPedido = this._MontarParametroPeriodo(this.PeriodoPedido);
            this.ParametroSituacao = this._MontarParametroEnum(this.Situacao, OpcoesSituacaoVendaObra.Todos);
            this.ParametroOrdemRelatorio = this._MontarParametroEnum<OrdenacaoRelatorioVendaAcompanhaObra>(this.OrdemRelatorio, null);

            // The parameter is looked up for ParametrosImutaveis.OidFilial, not for the branches
            // in the filter.
            ResultadoOperacao<UseCases.Parametro.ObterParametroOutput> respostaPermiteFrete = new UseCases.Parametro.ObterParametros()
                .Executar(new UseCases.Parametro.ObterParametroInput { NomeInterno = "PERMITE_FRETE_NA_VENDA_PARA_EXPEDICAO", OidItem = this.ParametrosImutaveis.OidFilial }, this.dbContext, true);

            // Uppercasing makes "s" and "S" both count. A missing result or value gives false.
            this.PermiteFreteExpedicao = respostaPermiteFrete.Resultado?.Valor?.ToUpper() == "S";
        }

        /// <summary>
        /// Returns the names of the selected statuses ordered by Id, each trimmed and joined by ";
        /// ". It returns an empty string when no status is selected.
        /// </summary>
        private string MontarListaNomesStatusObra()
        {
            if (this.ListaStatusObra.FiltroPreenchido() && this.ListaStatusObra.Valor?.Length > 0)
            {
                var ids = this.ListaStatusObra.Valor.ToList();
                var nomes = dbContext.StatusObras
                    .Where(s => s.Id.HasValue && ids.Contains(s.Id.Value))
                    .OrderBy(s => s.Id)
                    .Select(s => s.Nome)
                    .ToList();
                return string.Join("; ", nomes.Select(n => n?.Trim()));
            }
            return "";
        }

        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return this._ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioVendaAcompanhaObra>();
        }

        /// <summary>
        /// Only Situacao offers a list of choices; its options come from the
        /// OpcoesSituacaoVendaObra enum.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            return new List<OpcoesFiltroDatasetOutput>
            {
                new OpcoesFiltroDatasetOutput
                {
                    NomeFiltro = nameof(this.Situacao),
                    Opcoes = this._ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoVendaObra>()
                }
            };
        }

        /// <summary>
        /// The query's Grupo1 columns are '' placeholders, so each record gets its key and label
        /// here before mapping to T. The list keeps the SQL ORDER BY sequence, and that ORDER BY
        /// matches the keys, so records with the same key sit next to each other.
        /// </summary>
        protected List<T> _CarregarDadosPorModelo<T>()
            where T : class, new()
        {
            SqlQueryBuilder sql = this.MontarSelectRelatorio();
            var registros = sql.BuscarDados<ObjetoVendaAcompanhaObraCompleto>(this.dbContext);
            var lista = new List<T>();
            foreach (var r in registros)
            {
                r.Grupo1 = this.MontarGrupo1(r);
                r.Grupo1Descricao = this.MontarGrupo1Descricao(r);
                T item = r.MapearPara<T>();
                lista.Add(item);
            }
            return lista;
        }

        private string MontarGrupo1(ObjetoVendaAcompanhaObraCompleto documento)
        {
            // The key follows OrdemRelatorio. A date key uses yyyy-MM-dd so that text order equals
            // date order, and a null date gives "". Any other value combines branch OID and order
            // number: OID 4 and order 1020 give "4-1020".
            return (OrdenacaoRelatorioVendaAcompanhaObra)this.OrdemRelatorio switch
            {
                OrdenacaoRelatorioVendaAcompanhaObra.Filial => documento.OidFilial.ToString(),
                OrdenacaoRelatorioVendaAcompanhaObra.Vendedor => documento.OidVendedor.ToString(),
                OrdenacaoRelatorioVendaAcompanhaObra.Cliente => documento.ClienteOid.ToString(),
                OrdenacaoRelatorioVendaAcompanhaObra.Data => documento.Data?.ToString("yyyy-MM-dd") ?? "",
                OrdenacaoRelatorioVendaAcompanhaObra.Obra => documento.IdObra.ToString(),
                _ => $"{documento.OidFilial}-{documento.NumeroPedido}"
            };
        }

        private string MontarGrupo1Descricao(ObjetoVendaAcompanhaObraCompleto documento)
        {
            // A null date yields just "DATA: ". A blank work nickname shows "(sem obra)".
            return (OrdenacaoRelatorioVendaAcompanhaObra)this.OrdemRelatorio switch
            {
                OrdenacaoRelatorioVendaAcompanhaObra.Filial => "FILIAL: " + documento.Filial,
                OrdenacaoRelatorioVendaAcompanhaObra.Vendedor => "VENDEDOR: " + documento.Vendedor,
                OrdenacaoRelatorioVendaAcompanhaObra.Cliente => "CLIENTE: " + documento.Cliente,
                OrdenacaoRelatorioVendaAcompanhaObra.Data => "DATA: " + documento.Data?.ToString("dd/MM/yyyy"),
                OrdenacaoRelatorioVendaAcompanhaObra.Obra => "OBRA: " + (string.IsNullOrWhiteSpace(documento.Obra) ? "(sem obra)" : documento.Obra),
                _ => $"PEDIDO: {documento.NumeroPedido}"
            };
        }

        /// <summary>
        /// Builds SQL that spreads an order-level value over that order's items in proportion to
        /// BaseItem, using a window over IP.numped. NULLIF turns a zero total into null so nothing
        /// divides by zero, and ISNULL turns that into 0. Example: freight 100 with items of 30 and
        /// 70 gives 30 and 70; if only the first item is eligible, it gets 100*30/30 = 100 and the
        /// other gets 0.
        /// </summary>
        private static string MontarRateioProporcional(string valorDespesa, string condicaoElegibilidade)
        {
            if (string.IsNullOrEmpty(condicaoElegibilidade))
            {
                // With no condition, every item of the order shares in the value.
                var total = "SUM((ISNULL(IP.quant, 0) * ISNULL(IP.preco, 0))) OVER (PARTITION BY IP.numped)";
                return $"ISNULL({valorDespesa} * {BaseItem} / NULLIF({total}, 0), 0)";
            }

            // Only eligible items count in the divisor, so the eligible shares still add up to the
            // full value.
            var totalElegivel = $"SUM(CASE WHEN {condicaoElegibilidade} THEN {BaseItem} ELSE 0 END) OVER (PARTITION BY IP.numped)";

            return $"CASE WHEN {condicaoElegibilidade} THEN " +
                $"ISNULL({valorDespesa} * {BaseItem} / NULLIF({totalElegivel}, 0), 0)" +
                       $" ELSE 0 END";
        }

        private string MontarExpressaoDespesasItem()
        {
            // Items with delivery type 'F' always carry freight; 'E' is added only when the branch
            // parameter allows it.
            string condicaoFrete = this.PermiteFreteExpedicao
                ? "IP.Tipoentr IN ('F', 'E')"
                : "IP.Tipoentr = 'F'";

            string condicaoOutrasDespesas = "ISNULL(IPC.RATEIOOUTRASDESPESAS, 0) = 1";

            // Per-item expenses are the item's own IPI and ST plus three prorated order values.
            // Freight follows the delivery-type rule, other expenses go to items flagged
            // RATEIOOUTRASDESPESAS = 1, and the financial addition goes to all items.
            return $"ISNULL(IP.ValorIPI, 0)" +
                   $" + ISNULL(IPC.VALORSUBSTRIBUTARIA, 0)" +
                   $" + {MontarRateioProporcional("ISNULL(P.FreteOrc, 0)", condicaoFrete)}" +
                   $" + {MontarRateioProporcional("ISNULL(P.OutrasDespesasInclusas, 0)", condicaoOutrasDespesas)}" +
                   $" + {MontarRateioProporcional("ISNULL(CPV.AcrescimoFinanceiro, 0)", null)}";
        }

        private SqlQueryBuilder MontarSelectRelatorio()
        {
            // The SELECT comes first, then FROM and WHERE, and GROUP BY only in the per-order
            // mode. ORDER BY always comes last.
            SqlQueryBuilder sql = new SqlQueryBuilder();

            if (this.ModeloAnalitico)
            {
                this.MontarSelectAnalitico(sql);
            }
            else
            {
                this.MontarSelectSintetico(sql);
            }

            this.MontarClausulaFrom(sql);
            this.MontarClausulaWhere(sql);

            if (!this.ModeloAnalitico)
            {
                sql.AddGroupBy(this.MontarClausulaGroupBySintetico());
            }

            sql.AddOrderBy(this.MontarClausulaOrderBy());

            return sql;
        }

        private void MontarSelectSintetico(SqlQueryBuilder sql)
        {
            // Item columns are summed inside SUM. Order-level freight, other expenses and
            // financial addition are added once outside SUM, so they are not multiplied by the
            // item count; that is why they appear in GROUP BY. An order with no matching items
            // still gets a row, with TotalBruto 0.
            sql.AddSelect("P.Filial Filial,")
               .AddSelect("  P.DtPedido Data,")
               .AddSelect("  P.NumPed NumeroPedido,")
               .AddSelect("  V.NOME Vendedor,")
               .AddSelect("  P.RazaoCli Cliente,")
               .AddSelect("  ISNULL(O.Apelido, '') Obra,")
               .AddSelect("  SUM((ISNULL(IP.quant, 0) * ISNULL(IP.preco, 0))) TotalBruto,")
               .AddSelect("  (ISNULL(P.FreteOrc, 0) + ISNULL(P.OutrasDespesasInclusas, 0)")
               .AddSelect("   + SUM(ISNULL(IP.ValorIPI, 0))")
               .AddSelect("   + SUM(ISNULL(IPC.VALORSUBSTRIBUTARIA, 0))")
               .AddSelect("   + ISNULL(CPV.AcrescimoFinanceiro, 0)) TotalDespesas,")
               .AddSelect("  (SUM(ISNULL(IP.descrate, 0)) + SUM(ISNULL(IPC.DESCONTOGERAL, 0))) TotalDesconto,")
               .AddSelect("  ISNULL(P.Valped, 0) TotalPedido,")
               .AddSelect("  ISNULL(CPV.IdObra, 0) IdObra,")
               .AddSelect("  FIL.OID OidFilial,")
               .AddSelect("  V.RPESSOA OidVendedor,")
               .AddSelect("  P.CodClie ClienteOid,")
               .AddSelect("  '' Grupo1,")
               .AddSelect("  '' Grupo1Descricao");
        }

        private void MontarSelectAnalitico(SqlQueryBuilder sql)
        {
            // The expression is built once and placed in both Despesas and PrecoTotal.
            string despesasItem = this.MontarExpressaoDespesasItem();

            sql.AddSelect("P.Filial Filial,")
               .AddSelect("  P.DtPedido Data,")
               .AddSelect("  P.NumPed NumeroPedido,")
               .AddSelect("  V.NOME Vendedor,")
               .AddSelect("  P.RazaoCli Cliente,")
               .AddSelect("  ISNULL(O.Apelido, '') Obra,")
               .AddSelect("  ISNULL(P.Valped, 0) TotalPedido,")
               .AddSelect("  ISNULL(IP.item, 0) Item,")
               .AddSelect("  ISNULL(IP.CodPro, '') CodigoProduto,")
               .AddSelect("  CASE WHEN LEN(RTRIM(ISNULL(PRODC.DESCRICAOLONGA, ''))) > 0 THEN PRODC.DESCRICAOLONGA ELSE ISNULL(PROD.DESCR, '') END Produto,")
               .AddSelect("  ISNULL(IP.quant, 0) Quantidade,")
               .AddSelect("  ISNULL(IP.PrecoUniTOrig, 0) PrecoTabela,")
               .AddSelect("  ISNULL(IP.preco, 0) PrecoVenda,")
               .AddSelect("  (" + despesasItem + ") Despesas,")
               .AddSelect("  CASE WHEN ISNULL(IP.descrate, 0) > 0 THEN IP.descrate ELSE ISNULL(IPC.DESCONTOGERAL, 0) END Desconto,")
               .AddSelect($"  ({BaseItem} - ISNULL(IPC.DESCONTOGERAL, 0) + ({despesasItem})) PrecoTotal,")
               .AddSelect("  ISNULL(CPV.IdObra, 0) IdObra,")
               .AddSelect("  FIL.OID OidFilial,")
               .AddSelect("  V.RPESSOA OidVendedor,")
               .AddSelect("  P.CodClie ClienteOid,")
               .AddSelect("  '' Grupo1,")
               .AddSelect("  '' Grupo1Descricao");
        }

        private void MontarClausulaFrom(SqlQueryBuilder sql)
        {
            sql.AddFrom("PEDICLICAD P (NOLOCK)")
               .AddFrom("  JOIN PEDICLICOMPLEMENTO CPV (NOLOCK) ON CPV.NumPed = P.NumPed")
               .AddFrom("  LEFT JOIN ItemCliCad IP (NOLOCK) ON IP.numped = P.NumPed AND ISNULL(IP.SITFAT, 0) <> 2")
               .AddFrom("  LEFT JOIN ItemCliComplemento IPC (NOLOCK) ON IPC.NUMPED = IP.numped AND IPC.RITEM = IP.item")
               .AddFrom("  JOIN VENDEDOCAD V (NOLOCK) ON V.CODVEND = P.Codvend")
               .AddFrom("  LEFT JOIN Obra O (NOLOCK) ON O.Id = CPV.IdObra")
               .AddFrom("  JOIN FILIALCAD FIL (NOLOCK) ON FIL.FILIAL = P.Filial");
            // The product tables are joined only for the per-item mode, because only that SELECT
            // uses their columns.
            if (this.ModeloAnalitico)
            {
                sql.AddFrom("  LEFT JOIN PRODUTOCAD PROD (NOLOCK) ON PROD.CodPro = IP.CodPro")
                   .AddFrom("  LEFT JOIN COMPLEMENTOPRODUTO PRODC (NOLOCK) ON PRODC.CodPro = PROD.CodPro");
            }
        }

        private void MontarClausulaWhere(SqlQueryBuilder sql)
        {
            // Only orders with SitVen '2' are included. Branches are always filtered, because
            // validation requires at least one.
            sql.AddWhere("P.SitVen = '2'");
            sql.AddWhereCondicaoIn("FIL.OID", this.ListaFiliais.Valor);
            sql.AddWhereCondicao("P.DtPedido", this.PeriodoPedido);
            sql.AddWhereCondicao("V.RPESSOA", this.ListaVendedores);
            sql.AddWhereCondicao("P.CodClie", this.ListaClientes);

            if (this.Situacao == OpcoesSituacaoVendaObra.SomenteComObra)
            {
                sql.AddWhereAnd("ISNULL(CPV.IdObra, 0) > 0");
            }
            else if (this.Situacao == OpcoesSituacaoVendaObra.SomenteSemObra)
            {
                sql.AddWhereAnd("ISNULL(CPV.IdObra, 0) = 0");
            }

            // EXISTS keeps one row per order even when a work has several matching statuses. Rows
            // whose CPV.IdObra has no matching RelacionaObraStatus entry are excluded.
            if (this.ListaStatusObra.FiltroPreenchido() && this.ListaStatusObra.Valor?.Length > 0)
            {
                string condIn = this.ListaStatusObra.ToSqlWhere("ROS.IdStatus");
                sql.AddWhereAnd($"EXISTS (SELECT 1 FROM RelacionaObraStatus ROS (NOLOCK) WHERE ROS.IdObra = CPV.IdObra AND {condIn})");
            }
        }

        /// <summary>
        /// Every non-aggregated column of the per-order SELECT must be listed here, including the
        /// order-level values inside TotalDespesas. A column added to that SELECT must also be
        /// added here.
        /// </summary>
        private string MontarClausulaGroupBySintetico()
        {
            return "P.Filial, P.DtPedido, P.NumPed, V.NOME, P.RazaoCli, O.Apelido, P.FreteOrc, P.OutrasDespesasInclusas, CPV.AcrescimoFinanceiro, P.Valped, CPV.IdObra, FIL.OID, V.RPESSOA, P.CodClie";
        }

        private string MontarClausulaOrderBy()
        {
            // The leading columns match the Grupo1 key for each ordering, and the rest break ties
            // so rows come out in a fixed order within a group.
            string ordem = (OrdenacaoRelatorioVendaAcompanhaObra)this.OrdemRelatorio switch
            {
                OrdenacaoRelatorioVendaAcompanhaObra.Filial => "P.Filial, FIL.OID, P.DtPedido, P.NumPed",
                OrdenacaoRelatorioVendaAcompanhaObra.Vendedor => "V.NOME, V.RPESSOA, P.Filial, P.DtPedido, P.NumPed",
                OrdenacaoRelatorioVendaAcompanhaObra.Cliente => "P.RazaoCli, P.CodClie, P.Filial, P.DtPedido, P.NumPed",
                OrdenacaoRelatorioVendaAcompanhaObra.Data => "P.DtPedido, P.Filial, P.NumPed",
                OrdenacaoRelatorioVendaAcompanhaObra.Obra => "ISNULL(O.Apelido, ''), ISNULL(CPV.IdObra, 0), P.Filial, P.DtPedido, P.NumPed",
                _ => "P.NumPed, P.Filial, FIL.OID"
            };

            // In the per-item mode, items of the same order follow their item number.
            return ordem + (this.ModeloAnalitico ? ", IP.item" : "");
        }
    }
}
