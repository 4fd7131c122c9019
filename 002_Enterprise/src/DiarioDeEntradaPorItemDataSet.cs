/*
 * Lists incoming invoice items (report R0038), joined with their invoice header, product and cost
 * centre. Raw R0038 filters are validated, then wrapped in typed filter objects. Those objects are
 * summarised as header strings and finally turned into one SQL query. _InicializaFiltros creates
 * the filter properties that _InicializaParametros, ObterConsultaSql and MontarWhere all read, so
 * it has to run before them. The company's stock-movement key parameter decides whether the
 * product column and the selected-products text use product codes or internal codes. _Carregar
 * runs the query and stores the mapped rows in Dados.
 */
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros.ControleDeEstoque;

namespace Enterprise.Datasets.Entrada.DiarioDeEntrada
{
    /// <summary>
    /// Bound to report R0038; the constructor accepts only FiltrosRelatorioR0038, which is why the
    /// methods cast Filtros to that type without a check.
    /// </summary>
    [Relatorio("R0038")]
    public class DiarioDeEntradaPorItemDataSet : Dataset<DiarioDeEntradaPorItemDataSet>
    {
        public DiarioDeEntradaPorItemDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0038 filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "24";
        }

        #region Parâmetros
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroIgual<string> CodigoFilialOrigem { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        public FiltroIgual<string> Status { get; set; }
        public FiltroMaiorOuIgual<DateTime> DataEmissaoInicial { get; set; }
        public FiltroMenorOuIgual<DateTime> DataEmissaoFinal { get; set; }
        public FiltroIn<string[]> ListaProdutos { get; set; }
        public FiltroIn<string[]> ListaTpos { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<int[]> ListaFornecedores { get; set; }

        #endregion
        #region Propriedades

        [Parametro]
        public string ParamCodigoFilial { get; set; }
        [Parametro]
        public string ParamCodigoFilialOrigem { get; set; }
        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }
        [Parametro]
        public string ParamStatus { get; set; }
        [Parametro]
        public string ParamPeriodo { get; set; }
        [Parametro]
        public string ParamListaProdutos { get; set; }
        [Parametro]
        public string ParamListaProdutosSelecionados { get; set; }
        [Parametro]
        public string ParamListaTpos { get; set; }
        [Parametro]
        public string ParamListaTposSelecionados { get; set; }
        [Parametro]
        public string ParamListaFornecedores { get; set; }
        [Parametro]
        public string ParamListaFornecedoresSelecionados { get; set; }
        [Parametro]
        public string ParamListaClientes { get; set; }
        [Parametro]
        public string ParamListaClientesSelecionados { get; set; }
        [Parametro]
        public bool ParametroExibirColunaCodigoProduto { get; set; }
        #endregion

        #region Validações, Inicializadores, Preenchedores e sub-classes do Dataset

        /// <summary>
        /// Runs the validation pipeline over the R0038 filters. On failure it returns false and
        /// sets erroSistema to error E000A, whose message template gets the pipeline's message in
        /// place of %mensagem. On success erroSistema stays null.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            var filtros = (FiltrosRelatorioR0038)Filtros;
            var resultadoValidacao = new PipelineValidacoes<FiltrosRelatorioR0038>(filtros).Executar();
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacao.Mensagem }) };
            }
            return resultadoValidacao.DadosValidos;
        }

        /// <summary>
        /// Wraps each raw filter value in a typed filter object, and the list filters also get the
        /// DB context. Every later step reads these properties, so they are null until this has
        /// run.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosRelatorioR0038)Filtros;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            CodigoFilialOrigem = new FiltroIgual<string>(filtros.CodigoFilialOrigem);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
            Status = new FiltroIgual<string>(filtros.Status);
            DataEmissaoInicial = new FiltroMaiorOuIgual<DateTime>(filtros.DataEmissaoInicial);
            DataEmissaoFinal = new FiltroMenorOuIgual<DateTime>(filtros.DataEmissaoFinal);
            ListaProdutos = new FiltroIn<string[]>(filtros.ListaProduto, dbContext);
            ListaTpos = new FiltroIn<string[]>(filtros.ListaTpos, dbContext);
            ListaClientes = new FiltroIn<int[]>(filtros.ListaClientes, dbContext);
            ListaFornecedores = new FiltroIn<int[]>(filtros.ListaFornecedores, dbContext);
        }

        /// <summary>
        /// Turns the filters into header strings, using "Não" when a filter is empty. The list
        /// flags also act as gates: a list whose flag is "Não" is never looked up, so the name
        /// queries at the end only hit the database for lists that have entries.
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
            ParamCodigoFilialOrigem = CodigoFilialOrigem.FiltroPreenchido() ? CodigoFilialOrigem.Valor : "Não";
            // Only the exact value "S" prints as "Sim"; any other filled value shows as "Não".
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            ParamStatus = Status.FiltroPreenchido() ? Status.Valor : "Não";
            // A missing bound shows as underscores. For example, with only a start date the text
            // is that date in dd/MM/yyyy followed by "até __/__/____".
            if (FiltroDefinido(DataEmissaoInicial) && FiltroDefinido(DataEmissaoFinal))
            {
                ParamPeriodo = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataEmissaoInicial))
            {
                ParamPeriodo = $"{DataEmissaoInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataEmissaoFinal))
            {
                ParamPeriodo = $"__/__/____ até {DataEmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodo = "__/__/____ até __/__/____";
            }
            ParamListaProdutos = ListaProdutos.FiltroPreenchido() && ListaProdutos.Valor.Any() ? "Sim" : "Não";
            ParamListaTpos = ListaTpos.FiltroPreenchido() && ListaTpos.Valor.Any() ? "Sim" : "Não";
            ParamListaClientes = ListaClientes.FiltroPreenchido() && ListaClientes.Valor.Any() ? "Sim" : "Não";
            ParamListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? "Sim" : "Não";

            // A value of "C" turns on the product-code column. "R" makes the product list show
            // internal codes. An empty or other value falls back to the sorted codes themselves.
            var colunaParamtro = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);
            ParametroExibirColunaCodigoProduto = colunaParamtro == "C";
            ParamListaProdutosSelecionados = ParamListaProdutos == "Não" ? "Não" : ObterCodigoOuReferenciaProdutos(dbContext, colunaParamtro);
            ParamListaTposSelecionados = ParamListaTpos == "Não" ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, ListaTpos);
            ParamListaClientesSelecionados = ParamListaClientes == "Não" ? "Não" : MontarListaFiltro.NomesClientes(dbContext, ListaClientes);
            ParamListaFornecedoresSelecionados = ParamListaFornecedores == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, ListaFornecedores);
        }

        /// <summary>
        /// Maps every returned row into a result record column by column. Through the Get helpers,
        /// a missing or null column becomes an empty string, zero or a null date instead of
        /// failing. Returns Sucesso whenever the query and mapping do not throw.
        /// </summary>
        public override ResultadoOperacao<DiarioDeEntradaPorItemDataSet> _Carregar()
        {
            var query = ObterConsultaSql();
            var resultado = ExecutarSQL.DictAsObject(query, dbContext).Select(row => new ObjetoFinalDiarioDeEntradaPorItem
            {
                Descricao = GetStringValue(row, "DESCRICAO"),
                ValorUnitario = GetDecimalValue(row, "PRECO"),
                ValorTotal = GetDecimalValue(row, "PRECOTOTAL"),
                NotaFiscal = GetStringValue(row, "NUMNOTA"),
                Unidade = GetStringValue(row, "unidade"),
                Ccusto = GetStringValue(row, "ccusto"),
                Quantidade = GetDecimalValue(row, "QUANT"),
                CodigoProduto = GetStringValue(row, "CODPRO"),
                DataChegada = GetDateTimeValue(row, "DTCHEG"),
                Filial = GetStringValue(row, "FILIAL"),
                CodigoInterno = GetStringValue(row, "CodInterno"),
            }).ToList();
            Dados = resultado;
            return ResultadoOperacao<DiarioDeEntradaPorItemDataSet>.Sucesso(this);
        }

        /// <summary>
        /// When ImprimirDescricaoLonga is exactly "S", the description comes from
        /// ComplementoProduto through a LEFT JOIN. Products without a complement row then still
        /// appear, with a null description. Otherwise the product's own Descr is used.
        /// </summary>
        private string ObterConsultaSql()
        {
            string descricaoAEntrar;
            string joinPCLonga = "";


            if (ImprimirDescricaoLonga.Valor == "S")
            {
                descricaoAEntrar = $"PC.DescricaoLonga AS DESCRICAO";
                joinPCLonga = $"LEFT JOIN ComplementoProduto PC ON PC.CodPro = PR.CodPro";
            }
            else
            {
                descricaoAEntrar = $"PR.Descr AS DESCRICAO";
            }

            // The item's conversion factor wins only when positive. A null IT.FaConv becomes 0
            // through ISNULL, and a zero one also falls back to PR.FaConv. Rows are ordered by
            // arrival date, then order number, then product code.
            string consulta = $@"
            SELECT 
                {descricaoAEntrar},
                PR.CodInterno,
                PR.Unid1,
                CASE WHEN ISNULL(IT.FaConv,0) > 0 THEN IT.FaConv ELSE PR.FaConv END AS FaConv,
                PR.DV,
                IT.VALCHE,
                IT.PRECO,
                IT.PRECOTOTAL,
                NF.NUMNOTA,
                IT.UNIDADE,
                CC.NOMECENTROCUSTO AS CCUSTO,
                IT.QUANT,
                IT.CODPRO,
                NF.DTCHEG,
                NF.FILIAL,
                NF.VALCONTAB,
                NF.VALFRETE,
                NF.VALIPI,
                NF.DESCONTO,
                NF.VALNFCHE
            FROM ITNFENTCAD IT
            JOIN NFENTRACAD NF ON IT.NUMORD = NF.NUMORD
            JOIN PRODUTOCAD PR ON IT.CODPRO = PR.CODPRO
            LEFT JOIN CLIENTECENTROCUSTO CC ON IT.CCUSTO = CC.ID_CLIENTECENTROCUSTO
            {joinPCLonga}
            {MontarWhere()}
            ORDER BY IT.DTCHEG, IT.NUMORD, IT.CODPRO
        ";

            return consulta;
        }

        /// <summary>
        /// Collects conditions and joins them with AND. The three fixed conditions mean the list is
        /// never empty, so the clause is always well formed; with only a branch filter, for
        /// example, it holds the fixed three plus the branch test.
        /// </summary>
        private string MontarWhere()
        {
            var filtros = new List<string>
            {
                "IT.ATUAITEM = 1",
                "IT.CODPRO <> '99999'",
                "NF.Est IN ('1','3')"
            };

            if (FiltroDefinido(CodigoFilial))
                filtros.Add(CodigoFilial.ToSqlWhere("IT.FILIAL"));


            if (FiltroDefinido(CodigoFilialOrigem))
                filtros.Add(CodigoFilialOrigem.ToSqlWhere("NF.FILTRANSF"));

            if (FiltroDefinido(Status))
                filtros.Add(Status.ToSqlWhere("PR.STATUS"));

            // Dates are written as yyyy-MM-dd literals, so only the date part of the filter value
            // reaches the query.
            if (FiltroDefinido(DataEmissaoInicial))
                filtros.Add($"IT.DTCHEG >= '{DataEmissaoInicial.Valor:yyyy-MM-dd}'");

            if (FiltroDefinido(DataEmissaoFinal))
                filtros.Add($"IT.DTCHEG <= '{DataEmissaoFinal.Valor:yyyy-MM-dd}'");

            // Clients and suppliers are both matched against NF.CODFOR. When both lists are set
            // they are joined with OR, so a row qualifies if its code is in either list.
            if (FiltroDefinido(ListaClientes) && FiltroDefinido(ListaFornecedores))
                filtros.Add($"({ListaClientes.ToSqlWhere("NF.CODFOR")} OR {ListaFornecedores.ToSqlWhere("NF.CODFOR")})");
            else if (FiltroDefinido(ListaClientes))
                filtros.Add(ListaClientes.ToSqlWhere("NF.CODFOR"));
            else if (FiltroDefinido(ListaFornecedores))
                filtros.Add(ListaFornecedores.ToSqlWhere("NF.CODFOR"));

            if (FiltroDefinido(ListaProdutos))
                filtros.Add(ListaProdutos.ToSqlWhere("IT.CODPRO"));

            if (FiltroDefinido(ListaTpos))
                filtros.Add(ListaTpos.ToSqlWhere("NF.TPO"));

            return "WHERE 1=1 AND " + string.Join(" AND ", filtros);
        }


        /// <summary>
        /// A missing key or null value gives an empty string. Other values go through ToString and
        /// are trimmed, so padded text columns print without surrounding spaces.
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString().Trim();
        }

        /// <summary>
        /// A missing key or null yields 0. Any other value goes through Convert.ToDecimal, which
        /// throws if the value cannot be converted.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0m;
            return Convert.ToDecimal(row[key]);
        }

        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Returns null rather than a default date when the column is absent or null, so
        /// DataChegada stays empty in that case.
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }

        /// <summary>
        /// With key "R" the text comes from a lookup of internal codes. With any other key it sorts
        /// a copy of the selected codes and joins them with ", ", so {"B","A"} becomes "A, B".
        /// Sorting the copy leaves the filter's own array in its original order.
        /// </summary>
        private string ObterCodigoOuReferenciaProdutos(EnterpriseDBContext dbContext, string colunaDeReferencia)
        {
            if (!ListaProdutos.FiltroPreenchido())
                return string.Empty;

            var produtosSelecionados = string.Empty;

            if (colunaDeReferencia == "R")
            {
                produtosSelecionados = MontarListaFiltro.CodigosInternosProdutos(dbContext, ListaProdutos);
            }
            else
            {
                var produtos = (string[])ListaProdutos.Valor.Clone();
                Array.Sort(produtos);
                produtosSelecionados = string.Join(", ", produtos);
            }

            return produtosSelecionados;
        }
        /// <summary>
        /// A null result at any level yields an empty string. Callers then treat it as neither "C"
        /// nor "R".
        /// </summary>
        private string ParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            var obterParametroInput = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = oidEmpresa
            };

            var resultado = new ObterParametros().Executar(obterParametroInput, dbContext, true);
            if (resultado == null || resultado.Resultado == null || resultado.Resultado.Valor == null)
                return string.Empty;

            return resultado.Resultado.Valor;
        }
        #endregion

        /// <summary>
        /// One report line per invoice item, filled by _Carregar from the query columns of the same
        /// row.
        /// </summary>
        public sealed class ObjetoFinalDiarioDeEntradaPorItem
        {
            public string Descricao { get; set; }
            public string Unidade { get; set; }
            public decimal ValorUnitario { get; set; }
            public decimal ValorTotal { get; set; }
            public string NotaFiscal { get; set; }
            public string Ccusto { get; set; }
            public decimal Quantidade { get; set; }
            public string CodigoProduto { get; set; }
            public DateTime? DataChegada { get; set; }
            public string Filial { get; set; }
            public string CodigoInterno { get; set; }
        }
    }
}
