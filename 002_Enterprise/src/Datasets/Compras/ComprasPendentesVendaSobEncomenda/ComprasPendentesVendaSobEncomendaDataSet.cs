/*
 * Produces the data for a report of customer order items sold on order whose quantity is still not
 * delivered, together with the stock available for them and any linked purchase order. The filter
 * object is validated, wrapped into typed filter properties, and turned into readable header
 * parameters. _InicializaFiltros must run before _InicializaParametros and _Carregar, since both
 * read the filter properties it assigns. _Carregar joins ConsultaBase and CondicoesDaConsulta into
 * one SQL text, maps each returned row to ObjetoFinalComprasPendenteSobEncomenda, and passes the
 * list to CarregarDadosDeRetornoDoDataSet, which subclasses override to shape the final output.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda
{
    /// <summary>
    /// Abstract base: the query, filtering and row mapping are shared here, and each subclass
    /// decides what the mapped rows become by overriding CarregarDadosDeRetornoDoDataSet.
    /// </summary>
    public abstract class ComprasPendentesVendaSobEncomendaDataSet : Dataset<ComprasPendentesVendaSobEncomendaDataSet>
    {
        #region Construtor

        /// <summary>
        /// Filtros arrives as a plain object and is cast to
        /// FiltrosComprasPendentesVendaSobEncomenda in every method that reads it, so callers must
        /// pass that type.
        /// </summary>
        public ComprasPendentesVendaSobEncomendaDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis, null)
        {
            CodigoMenuAcesso = "8";
        }

        #endregion

		#region Métodos virtuais

		/// <summary>
		/// Called once at the end of _Carregar with every mapped row. This body does nothing and
		/// Dados is not assigned in this class, so the rows are dropped unless a subclass overrides
		/// this.
		/// </summary>
		protected virtual void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendenteSobEncomenda> dados)
        {

		}

        #endregion

        #region Propriedades Filtro
        /// <summary>
        /// These stay null until _InicializaFiltros assigns them, so any method that reads them
        /// depends on that call having run first.
        /// </summary>
        public FiltroIn<string[]> Filiais { get; set; }
        public FiltroIn<string[]> Vendedores { get; set; }
        public FiltroIn<int[]> Fornecedores { get; set; }
        public FiltroIn<string[]> Compradores { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> ExibirSomenteVendasComComprasNaoRealizadas { get; set; }
        public FiltroIgual<string> ImprimirCustoDaUltimaCompra { get; set; }
        public FiltroIgual<string> PedidosComSemReservaOuAmbos { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        #endregion

        #region Propriedades Parametro
        /// <summary>
        /// Text shown in the report header: "Sim"/"Não" flags, the period text, the reservation
        /// label and the lists of selected names. All are filled by _InicializaParametros.
        /// </summary>
        [Parametro]
        public string ParametroFiliais { get; set; }
        [Parametro]
        public string ParametroVendedores { get; set; }
        [Parametro]
        public string ParametroFornecedores { get; set; }
        [Parametro]
        public string ParametroCompradores { get; set; }
        [Parametro]
        public string ParametroPeriodo { get; set; }
        [Parametro]
        public string ParametroExibirSomenteVendasComComprasNaoRealizadas { get; set; }
        [Parametro]
        public string ParametroImprimirCustoDaUltimaCompra { get; set; }
        [Parametro]
        public string ParametroTipoPedidoComSemReservaOuAmbos { get; set; }
        [Parametro]
        public string ParametroImprimirDescricaoLonga { get; set; }
        [Parametro]
        public string ParametroListaFiliais { get; set; }
        [Parametro]
        public string ParametroListaFornecedores { get; set; }
        [Parametro]
        public string ParametroListaVendedores { get; set; }
        [Parametro]
        public string ParametroListaCompradores { get; set; }
        #endregion

        /// <summary>
        /// The checks run in order: the filter object must not be null, both dates must be given,
        /// and the period must be valid. On failure the pipeline message is placed into the E000A
        /// template through the %mensagem key, and false is returned.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
			erroSistema = null;

            // A filter object of another type throws here when the cast runs. A null object passes
            // the cast and is then rejected by the first pipeline check.
            FiltrosComprasPendentesVendaSobEncomenda filtros = (FiltrosComprasPendentesVendaSobEncomenda)Filtros;

            var ret = new PipelineValidacoes<FiltrosComprasPendentesVendaSobEncomenda>(filtros)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicial), "Informe a Data Inicial.")
                .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinal), "Informe a Data Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicial, p.DataFinal, false), "Data de Período inválido.")
                .Executar();

            if (!ret.DadosValidos)
            {
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
					{ "%mensagem",  ret.Mensagem  } })
                };
            }

            return ret.DadosValidos;
        }

        /// <summary>
        /// Copies each raw filter value into a typed wrapper. The list filters also get dbContext,
        /// while the date and flag filters do not.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            FiltrosComprasPendentesVendaSobEncomenda filtros = (FiltrosComprasPendentesVendaSobEncomenda)Filtros;

            Filiais = new FiltroIn<string[]>(filtros.Filiais, dbContext);
            Vendedores = new FiltroIn<string[]>(filtros.Vendedores, dbContext);
            Fornecedores = new FiltroIn<int[]>(filtros.Fornecedores, dbContext);
            Compradores = new FiltroIn<string[]>(filtros.Compradores, dbContext);
            // Both bounds are inclusive (>= start, <= end). CondicoesDaConsulta applies both of
            // them to VEN.DTVEN.
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
            ExibirSomenteVendasComComprasNaoRealizadas = new FiltroIgual<string>(filtros.ExibirSomenteVendasComComprasNaoRealizadas);
            ImprimirCustoDaUltimaCompra = new FiltroIgual<string>(filtros.ImprimirCustoDaUltimaCompra);
            PedidosComSemReservaOuAmbos = new FiltroIgual<string>(filtros.PedidosComSemReservaOuAmbos);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        }

        /// <summary>
        /// A list filter counts as "Sim" only when it is filled and has at least one element. An
        /// empty array gives "Não".
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParametroFiliais = Filiais.FiltroPreenchido() && Filiais.Valor.Any() ? "Sim" : "Não";
            ParametroVendedores = Vendedores.FiltroPreenchido() && Vendedores.Valor.Any() ? "Sim" : "Não";
            ParametroFornecedores = Fornecedores.FiltroPreenchido() && Fornecedores.Valor.Any() ? "Sim" : "Não";
            ParametroCompradores = Compradores.FiltroPreenchido() && Compradores.Valor.Any() ? "Sim" : "Não";

            // Dates are shown as dd/MM/yyyy, and a missing side appears as __/__/____. Validation
            // requires both dates, but every combination still produces text.
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParametroPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial))
            {
                ParametroPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinal))
            {
                ParametroPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodo = $"__/__/____ até __/__/____";
            }

            ParametroExibirSomenteVendasComComprasNaoRealizadas = ExibirSomenteVendasComComprasNaoRealizadas.FiltroPreenchido() && ExibirSomenteVendasComComprasNaoRealizadas.Valor == "S" ? "Sim" : "Não";
            ParametroImprimirCustoDaUltimaCompra = ImprimirCustoDaUltimaCompra.FiltroPreenchido() && ImprimirCustoDaUltimaCompra.Valor == "S" ? "Sim" : "Não";
            // Only the first character is checked. "S" gives "Com Reserva", "N" gives "Sem
            // Reserva", and any other character, for example "A", gives "Ambos". An unfilled
            // filter gives an empty string.
            ParametroTipoPedidoComSemReservaOuAmbos = PedidosComSemReservaOuAmbos.FiltroPreenchido() ? PedidosComSemReservaOuAmbos.Valor.Substring(0, 1) == "S" ? "Com Reserva" : PedidosComSemReservaOuAmbos.Valor.Substring(0, 1) == "N" ? "Sem Reserva" : "Ambos" : string.Empty;
            ParametroImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";


            // These must come after the flags above because they test them. When a flag is "Sim",
            // the names are looked up in the database through MontarListaFiltro.
            ParametroListaFiliais = ParametroFiliais == "Não" ? "Não" : MontarListaFiltro.NomesFiliais(dbContext, Filiais, false);
            ParametroListaFornecedores = ParametroFornecedores == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, Fornecedores);
            ParametroListaVendedores = ParametroVendedores == "Não" ? "Não" : MontarListaFiltro.NomesVendedores(dbContext, Vendedores);
            ParametroListaCompradores = ParametroCompradores == "Não" ? "Não" : MontarListaFiltro.NomesCompradores(dbContext, Compradores);
        }

        /// <summary>
        /// Runs one query and maps each row to the shared row type. The result holds this dataset
        /// itself, with whatever the subclass hook stored on it.
        /// </summary>
        public override ResultadoOperacao<ComprasPendentesVendaSobEncomendaDataSet> _Carregar()
        {
            string sql = ConsultaBase();
            string sqlFormatado = CondicoesDaConsulta(sql);

            // Text columns are trimmed, and null becomes an empty string. Dates become null when
            // their text is empty. The numeric columns use ?? 0 before conversion, so a C# null
            // value becomes 0.
            List<ObjetoFinalComprasPendenteSobEncomenda> dados = ExecutarSQL.DictAsObject(sqlFormatado, dbContext).Select(row => new ObjetoFinalComprasPendenteSobEncomenda
            {
                CodigoProduto = row["CODIGOPRODUTO"]?.ToString().Trim() ?? string.Empty,
                DescricaoProduto = row["DESCRICAOPRODUTO"]?.ToString().Trim() ?? string.Empty,
                DataVenda = !string.IsNullOrEmpty(row["DATAVENDA"]?.ToString()) ? Convert.ToDateTime(row["DATAVENDA"]) : null,
                Filial = row["FILIAL"]?.ToString().Trim() ?? string.Empty,
                FilialRetirada = row["FILIALRETIRADA"]?.ToString().Trim() ?? string.Empty,
                CodigoFornecedor = Convert.ToInt32(row["CODFOR"] ?? 0),
                NomeFornecedor = row["NOMEFOR"]?.ToString().Trim() ?? string.Empty,
                PrecoCompra = Convert.ToDecimal(row["PRECOCOMP"] ?? 0),
                Quantidade = Convert.ToDecimal(row["QUANT"] ?? 0),
                NumeroPedido = Convert.ToInt32(row["NUMPED"] ?? 0),
                Vendedor = row["VENDEDOR"]?.ToString()?.Trim() ?? string.Empty,
                DataPrevisaoDeEntrega = !string.IsNullOrEmpty(row["PREVISAOENTREGA"]?.ToString()) ? Convert.ToDateTime(row["PREVISAOENTREGA"]) : null,
                QuantidadeDisponivel = Convert.ToDecimal(row["QTDEDISPONIVEL"] ?? 0),
                NumeroPedidoCompra = Convert.ToInt32(row["NUMPEDCOMPRA"] ?? 0),
                Item = Convert.ToInt32(row["ITEM"] ?? 0),
            }).ToList();

            // This hook is the only step that passes the mapped rows on. Without an override the
            // list is discarded.
            CarregarDadosDeRetornoDoDataSet(dados);

            return ResultadoOperacao<ComprasPendentesVendaSobEncomendaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Appends one AND clause per filled filter, then the ORDER BY. This relies on ConsultaBase
        /// ending inside an open WHERE clause.
        /// </summary>
        private string CondicoesDaConsulta(string sql)
        {
            // Filiais matches ITC.FILIAL, the sale branch, and not FILIALRETIRADA.
            if (Filiais.FiltroPreenchido()) { sql += " AND " + Filiais.ToSqlWhere("ITC.FILIAL") + " "; }

            if (Vendedores.FiltroPreenchido()) { sql += " AND " + Vendedores.ToSqlWhere("PED.CODVEND") + " "; }

            // Fornecedores and Compradores test product columns, so they match the product's
            // supplier and buyer and not the purchase order.
            if (Fornecedores.FiltroPreenchido()) { sql += " AND " + Fornecedores.ToSqlWhere("PRO.CODFOR") + " "; }

            if (Compradores.FiltroPreenchido()) { sql += " AND " + Compradores.ToSqlWhere("PRO.COMPRADOR") + " "; }

            // The null-conditional call with ?? false skips a date wrapper that was never created,
            // instead of throwing.
            if (DataInicial?.FiltroPreenchido() ?? false) { sql += " AND " + DataInicial.ToSqlWhere("VEN.DTVEN") + " "; }

            if (DataFinal?.FiltroPreenchido() ?? false) { sql += " AND " + DataFinal.ToSqlWhere("VEN.DTVEN") + " "; }

            //TMP1.NUMPED IS NULL
            if (ExibirSomenteVendasComComprasNaoRealizadas.FiltroPreenchido() && ExibirSomenteVendasComComprasNaoRealizadas.Valor == "S")
            {
                // TMP1 is LEFT JOINed in ConsultaBase, so a null NUMPED means no received entry
                // invoice was found for the linked purchase order and product.
                sql += " AND TMP1.NUMPED IS NULL ";
            }
            //ITC.RESERVA = 'S' OR 'N'
            if (PedidosComSemReservaOuAmbos.FiltroPreenchido() && "SN".Contains(PedidosComSemReservaOuAmbos.Valor.Substring(0, 1)))
            {
                // The single character is passed through SqlHelper.FormatarValorSql instead of
                // being concatenated raw.
                sql += " AND ITC.RESERVA = " + SqlHelper.FormatarValorSql(PedidosComSemReservaOuAmbos.Valor.Substring(0, 1)) + " ";
            }

            // The line break keeps the ORDER BY apart from the last appended condition. The sort
            // uses the SELECT aliases NOMEFOR, DESCRICAOPRODUTO, DATAVENDA and PREVISAOENTREGA.
            sql += Environment.NewLine;
            sql += "ORDER BY NOMEFOR, DESCRICAOPRODUTO, DATAVENDA, PREVISAOENTREGA";

            return sql;
        }

        /// <summary>
        /// Three columns are chosen per call, and two of those choices query parameters from the
        /// database. The WHERE is left open so that CondicoesDaConsulta can append AND clauses.
        /// </summary>
        private string ConsultaBase()
        {
            // The long description comes from COMPLEMENTOPRODUTO through a LEFT JOIN, so it can be
            // null for products without a complement row.
            string campoDescricao = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "CPR.DESCRICAOLONGA" : "PRO.DESCR";
            // When the key parameter is "R", the product code column is PRO.CODINTERNO. Any other
            // value, including the empty string returned when the parameter is missing, gives
            // PRO.CODPRO.
            string campoChave = ObterParametroChaveDeMovimentacaoDoEstoque(dbContext) == "R" ? "PRO.CODINTERNO" : "PRO.CODPRO";
            // This only picks the table alias in front of PRECOCOMP: the sale item (ITC) when the
            // simulation parameter is "S", otherwise the product (PRO).
            string campoPrecoCompra = ParametroSimulacaoPesquisaOrcamento(dbContext) ? "ITC" : "PRO";

            // QUANT is the ordered quantity minus the delivered quantity. QTDEDISPONIVEL is stock
            // minus reserved quantity at the pickup branch when FILIALRETIRADA is set, otherwise
            // at the sale branch. TMP1 is the union of three sources of received entries, by
            // invoice item, by conference list and by purchase order attendance. Each source keeps
            // only invoices flagged ATUALIZ = 1 and not cancelled, and drops an invoice when an
            // outgoing item refers back to it for the same product and quantity. The WHERE keeps
            // items on order (ENCOMENDA > 0) with an open quantity, and it excludes express orders
            // once a purchase order is linked.
            string sql = $@"SELECT {campoChave} CODIGOPRODUTO,
                                {campoDescricao} DESCRICAOPRODUTO,
                                ITC.FILIAL,
                                ITC.FILIALRETIRADA,
                                PRO.CODFOR,
                                FRN.NOME NOMEFOR,
                                VEN.DTVEN DATAVENDA,
                                PRO.CODINTERNO,
                                {campoPrecoCompra}.PRECOCOMP,
                                ITC.QUANT - ITC.QUANTENT QUANT,
                                PED.NUMPED,
                                VD.NOME VENDEDOR,
                                ITC.DTPREVENT PREVISAOENTREGA,
                                IFE.QUANT - IFE.QTDERESERV QTDEDISPONIVEL,
                                RPC.NUMPEDCOMPRA,
                                ITC.ITEM
                         FROM PEDICLICAD PED
                            JOIN ITEMCLICAD ITC ON PED.NUMPED = ITC.NUMPED
                            JOIN PRODUTOCAD PRO ON ITC.CODPRO = PRO.CODPRO
                            LEFT JOIN COMPLEMENTOPRODUTO CPR ON PRO.CODPRO = CPR.CODPRO
                            JOIN VENDASSCAD VEN ON PED.NUMPED = VEN.NUMPED
                            JOIN ITEMCLICOMPLEMENTO ICC ON ITC.NUMPED = ICC.NUMPED AND ITC.ITEM = ICC.RITEM
                            JOIN ITEM FRN ON PRO.CODFOR = FRN.OID
                            JOIN VENDEDOCAD VD ON PED.CODVEND = VD.CODVEND
                            JOIN ITEMFILEST IFE ON IFE.FILIAL = (CASE WHEN ITC.FILIALRETIRADA <> '' THEN ITC.FILIALRETIRADA ELSE ITC.FILIAL END) 
                                                AND IFE.CODPRO = ITC.CODPRO
                            LEFT JOIN RELACIONAPEDIDOCOMPRAORCAMENTO RPC ON ITC.ITEM = RPC.ITEMVENDA
                            LEFT JOIN ITEMFORCAD ITF ON ITF.NUMPED = RPC.NUMPEDCOMPRA AND ITF.ITEM = RPC.ITEMCOMPRA
                            LEFT JOIN (	SELECT IT1.NUMPED,
                                               IT1.CODPRO
                            		    FROM NFENTRACAD NF1
                            			    JOIN ITNFENTCAD IT1 ON IT1.NUMORD = NF1.NUMORD
                            			WHERE NF1.ATUALIZ = 1
                            			AND NF1.DTCANCEL IS NULL
                            			AND NF1.NUMORD NOT IN (	SELECT IFS.NUMORDDEV
                                                                FROM ITNFSAICAD IFS
                        										WHERE IFS.CODPRO = IT1.CODPRO
                            									AND IFS.NUMORDDEV = NF1.NUMORD
                            									AND IFS.QUANT = IT1.QUANT )
                                        UNION
                                        SELECT CL.NUMPED,
                                               CL.CODPRO
                                        FROM CONFEREPEDIDOLISTA CL
                                            JOIN COMPLEMENTONFENTRA CF ON CF.NUMEROLISTACONFERENCIA = CL.NUMEROLISTA
                                            JOIN NFENTRACAD NF2 ON NF2.NUMORD = CF.NUMORD
                                            JOIN ITNFENTCAD IT2 ON IT2.NUMORD = NF2.NUMORD
                                        WHERE NF2.ATUALIZ = 1 AND NF2.DTCANCEL IS NULL AND NF2.NUMORD NOT IN ( SELECT IFS1.NUMORDDEV
                                                                                                               FROM ITNFSAICAD IFS1
                                        										   WHERE IFS1.CODPRO = IT2.CODPRO
                                        										   AND IFS1.NUMORDDEV = NF2.NUMORD
                                        									   AND IFS1.QUANT = IT2.QUANT )
                        			    UNION
                        				SELECT AC.NUMEROPEDIDO NUMPED,
                                               AC.CODPRO
                        				FROM ATENDEPEDIDOCOMPRA AC
                        				    JOIN NFENTRACAD NF3 ON NF3.NUMORD = AC.NUMERONOTA
                        				    JOIN ITNFENTCAD IT3 ON IT3.NUMORD = AC.NUMERONOTA AND IT3.CODPRO = AC.CODPRO AND IT3.ITEM = AC.ITEMNOTA
                        				WHERE NF3.ATUALIZ = 1 AND NF3.DTCANCEL IS NULL
                        				AND NF3.NUMORD NOT IN (	SELECT IFS2.NUMORDDEV
                                                                FROM ITNFSAICAD IFS2
                        										WHERE IFS2.CODPRO = IT3.CODPRO
                        										AND IFS2.NUMORDDEV = NF3.NUMORD
                        										AND IFS2.QUANT = IT3.QUANT )) TMP1
                        	ON TMP1.CODPRO = ITF.CODPRO AND TMP1.NUMPED = RPC.NUMPEDCOMPRA
                         WHERE  PED.SITVEN = '2'
                         AND ICC.ENCOMENDA > 0
                         AND (ITC.QUANT - ITC.QUANTENT) > 0
                         AND (ICC.ENCOMENDAEXPRESSA = 0 OR RPC.NUMPEDCOMPRA IS NULL) ";

            return sql;
        }

        /// <summary>
        /// One row per sale item returned by the query. DataVenda, CodigoFornecedor and Item are
        /// internal, while the other members are public.
        /// </summary>
        public sealed class ObjetoFinalComprasPendenteSobEncomenda
        {
            public string NomeFornecedor { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public int NumeroPedido { get; set; }
            public string Vendedor { get; set; }
            public string Filial { get; set; }
            public string FilialRetirada { get; set; }
            public DateTime? DataPrevisaoDeEntrega { get; set; }
            public decimal Quantidade { get; set; }
            public decimal QuantidadeDisponivel { get; set; }
            public int? NumeroPedidoCompra { get; set; }
            public decimal PrecoCompra { get; set; }
            internal DateTime? DataVenda { get; set; }
            internal int CodigoFornecedor { get; set; }
            internal int Item { get; set; }
        }

        /// <summary>
        /// Read for the branch in ParametrosImutaveis.OidFilial, not the company. Only the value
        /// "S" returns true.
        /// </summary>
        private bool ParametroSimulacaoPesquisaOrcamento(EnterpriseDBContext dbContext)
        {
            var inputObterParametro = new ObterParametroInput()
            {
                NomeInterno = "SIMULACAO_PESQUISA_ORCAMENTO",
                OidItem = ParametrosImutaveis.OidFilial
            };

            return new ObterParametros().Executar(inputObterParametro, dbContext).Resultado.Valor == "S";
        }

        private bool ParametroUtilizarDescricaoLongaProdutos(EnterpriseDBContext dbContext)
        {
            var inputObterParametro = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            return new ObterParametros().Executar(inputObterParametro, dbContext).Resultado.Valor == "S";
        }

        /// <summary>
        /// Read at company level. The method returns an empty string when the result, its Resultado
        /// or its Valor is null, so ConsultaBase then uses PRO.CODPRO.
        /// </summary>
        private string ObterParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext)
        {
            var inputObterParametro = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            var resultado = new ObterParametros().Executar(inputObterParametro, dbContext);
            return (resultado is not null && resultado.Resultado is not null && resultado.Resultado.Valor is not null) ? resultado.Resultado.Valor : string.Empty;
        }
    }
}
