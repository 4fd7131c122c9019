/*
 * Builds the data for report R002B, which lists sales order items whose ENCOMENDA column is
 * positive, together with the linked purchase order, its expected receipt date and any arrival
 * found through entry invoices. _InicializaFiltros wraps the raw FiltrosRelatorioR002B values, and
 * both _InicializaParametros and ObterConsultaPrincipal read those wrappers, so the filters must
 * be set up before either runs. _InicializaParametros turns the filters into display strings.
 * _Carregar runs the SQL from ObterConsultaPrincipal, maps each row into
 * ObjetoFinalChegadaPedidoSobEncomenda, and marks rows whose expected delivery comes before the
 * expected arrival.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using System.Linq.Expressions;
using System.Text;

namespace Enterprise.Datasets.Compras.ChegadaPedidoSobEncomenda
{
    [Relatorio("R002B")]
    public class ChegadaPedidoSobEncomendaDataSet
        : Dataset<ChegadaPedidoSobEncomendaDataSet>
    {
        #region Constructor

        public ChegadaPedidoSobEncomendaDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR002B filtros, ParametrosImutaveis parametrosImutaveis) 
           : base(dbContext, filtros, parametrosImutaveis) 
        {
            // This assignment runs after the base constructor, so any base constructor code still
            // sees the previous value of CodigoMenuAcesso.
            CodigoMenuAcesso = "20";
        }

        #endregion

        #region Fields

        #region Filtros

        /// <summary>
        /// The filter wrappers are declared as null! and are assigned only in _InicializaFiltros,
        /// so reading them before that call throws a NullReferenceException.
        /// </summary>
        public FiltroIn<string[]> ListaFiliaisDeVenda { get; set; } = null!;
        public FiltroIn<string[]> ListaFiliaisDeRetirada { get; set; } = null!;
        public FiltroIgual<string> Vendedor { get; set; } = null!;
        public FiltroIgual<string> MercadoriasRecebidas { get; set; } = null!;
        public FiltroMaiorOuIgual<DateTime?> DataInicialChegada { get; set; } = null!;
        public FiltroMenorOuIgual<DateTime?> DataFinalChegada { get; set; } = null!;
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; } = null!;

        #endregion

        #region Parameters

        /// <summary>
        /// These are display texts filled in _InicializaParametros: "Sim"/"Não" flags, a seller
        /// name, the raw received-goods value, a date range and lists of branch names.
        /// </summary>
        [Parametro] public string ParamSelecionouFiliaisDeVenda { get; set; } = null!;
        [Parametro] public string ParamSelecionouFiliaisDeRetirada { get; set; } = null!;
        [Parametro] public string ParamSelecionouVendedores { get; set; } = null!;
        [Parametro] public string ParamMercadoriasRecebidas { get; set; } = null!;
        [Parametro] public string ParamPeriodoChegada { get; set; } = null!;
        [Parametro] public string ParamImprimirDescricaoLonga { get; set; } = null!;
        [Parametro] public string ParamListaFiliaisDeVenda { get; set; } = null!;
        [Parametro] public string ParamListaFiliaisDeRetirada { get; set; } = null!;

        #endregion

        #endregion

        #region Methods

        #region Declared

        /// <summary>
        /// No checks are made here; the method always succeeds and reports a null error.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // The cast expects the base class to hold a FiltrosRelatorioR002B; any other filter
            // type throws an InvalidCastException here.
            var filtro = (FiltrosRelatorioR002B)Filtros;
            // Only the two branch list filters receive dbContext; the other wrappers take just the
            // raw value.
            ListaFiliaisDeVenda = new FiltroIn<string[]>(filtro.ListaFiliaisDeVenda, dbContext);
            ListaFiliaisDeRetirada = new FiltroIn<string[]>(filtro.ListaFiliaisDeRetirada, dbContext);
            Vendedor = new FiltroIgual<string>(filtro.Vendedor);
            MercadoriasRecebidas = new FiltroIgual<string>(filtro.MercadoriasRecebidas);
            DataInicialChegada = new FiltroMaiorOuIgual<DateTime?>(filtro.DataInicialChegada);
            DataFinalChegada = new FiltroMenorOuIgual<DateTime?>(filtro.DataFinalChegada);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtro.ImprimirDescricaoLonga);
        }

        protected override void _InicializaParametros()
        {
            // A filled filter with an empty array still yields "Não", because Any() must find at
            // least one element.
            ParamSelecionouFiliaisDeVenda = ListaFiliaisDeVenda.FiltroPreenchido() && ListaFiliaisDeVenda.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouFiliaisDeRetirada = ListaFiliaisDeRetirada.FiltroPreenchido() && ListaFiliaisDeRetirada.Valor.Any() ? "Sim" : "Não";
            // If a seller was chosen, this holds the seller's name from the database, or an empty
            // string when the code does not match any seller; otherwise it holds "Não".
            ParamSelecionouVendedores = Vendedor.FiltroPreenchido() ? ObterNomeVendedor() : "Não";
            // This shows the raw filter value itself, such as "N", not a "Sim"/"Não" translation.
            ParamMercadoriasRecebidas = MercadoriasRecebidas.FiltroPreenchido() ? MercadoriasRecebidas.Valor : "Não";

            // The four branches cover each mix of set and missing bounds, and a missing bound
            // prints as __/__/____. For example, a start date with no end gives "<start> até
            // __/__/____".
            if (FiltroDefinido(DataInicialChegada) && FiltroDefinido(DataFinalChegada))
            {
                ParamPeriodoChegada = $"{DataInicialChegada.Valor:dd/MM/yyyy} até {DataFinalChegada.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialChegada))
            {
                ParamPeriodoChegada = $"{DataInicialChegada.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalChegada))
            {
                ParamPeriodoChegada = $"__/__/____ até {DataFinalChegada.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodoChegada = $"__/__/____ até __/__/____";
            }

            // Only an exact, case-sensitive "S" counts as yes.
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";

            // The name lookup reuses the flag computed above, so it runs only when at least one
            // branch was actually chosen.
            ParamListaFiliaisDeVenda = ParamSelecionouFiliaisDeVenda == "Não"
                ? "Não"
                : MontarListaFiltro.NomesFiliais(dbContext, ListaFiliaisDeVenda, false);

            ParamListaFiliaisDeRetirada = ParamSelecionouFiliaisDeRetirada == "Não" 
                ? "Não" 
                : MontarListaFiltro.NomesFiliais(dbContext, ListaFiliaisDeRetirada, false);
        }

        private string ObterNomeVendedor()
        {
            // FirstOrDefault takes the first seller with a matching code and returns null when
            // there is none.
            var vendedor = dbContext.Vendedores.FirstOrDefault(p => p.Codigo == Vendedor.Valor);

            if (vendedor is null)
            {
                return "";
            }

            return vendedor.Nome;
        }

        public override ResultadoOperacao<ChegadaPedidoSobEncomendaDataSet> _Carregar()
        {
            // Each result row is read as a dictionary keyed by the SELECT column names, so every
            // key below, such as NOMECLIENTE or EntregaMenor, must match an alias in
            // ObterConsultaPrincipal. Null numbers become 0 and null texts become empty strings.
            // The description column is picked per row by ImprimirDescricaoLonga and has no
            // empty-string fallback. A date that is null or blank becomes null; any other text
            // goes through Convert.ToDateTime, which throws if it cannot be parsed.
            var sql = ObterConsultaPrincipal();
            List<ObjetoFinalChegadaPedidoSobEncomenda> dadosRetorno = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new ObjetoFinalChegadaPedidoSobEncomenda
                {
                    Orcamento = Convert.ToDecimal(row["NUMPED"] ?? 0),
                    CodigoProduto = row["CODPRO"]?.ToString().Trim() ?? string.Empty,
                    DescricaoProduto = ImprimirDescricaoLonga.Valor == "S" ? row["DESCRICAOLONGA"]?.ToString().Trim() : row["DESCR"]?.ToString().Trim(),
                    Quantidade = Convert.ToDecimal(row["QUANTIDADE"] ?? 0),
                    Cliente = row["NOMECLIENTE"]?.ToString().Trim() ?? string.Empty,
                    Vendedor = row["VENDEDOR"]?.ToString().Trim() ?? string.Empty,
                    FilialVenda = row["FILIALVENDA"]?.ToString().Trim() ?? string.Empty,
                    FilialRetirada = row["FILIALRETIRADA"]?.ToString().Trim() ?? string.Empty,
                    FilialCompra = row["FILIALCOMPRA"]?.ToString().Trim() ?? string.Empty,
                    PrevisaoDeEntrega = row["DTPREVENT"] == null || string.IsNullOrWhiteSpace(row["DTPREVENT"]?.ToString())
                        ? null
                        : Convert.ToDateTime(row["DTPREVENT"]),
                    PrevisaoDeChegada = row["DTPREVREC"] == null || string.IsNullOrWhiteSpace(row["DTPREVREC"]?.ToString())
                        ? null
                        : Convert.ToDateTime(row["DTPREVREC"]),
                    EntregaMenor = row["EntregaMenor"]?.ToString().Trim() ?? string.Empty
                })
                .ToList();

            // The query always returns EntregaMenor as an empty literal, and only this loop sets
            // it. A row gets "X" only when both dates exist and delivery is strictly earlier. For
            // example, delivery on day 10 and arrival on day 12 gives "X", while equal dates leave
            // it empty.
            foreach (var pedido in dadosRetorno)
            {
                if (pedido.PrevisaoDeEntrega != null && pedido.PrevisaoDeChegada != null &&
                    pedido.PrevisaoDeEntrega < pedido.PrevisaoDeChegada)
                {
                    pedido.EntregaMenor = "X";
                }
            }

            Dados = dadosRetorno;

            return ResultadoOperacao<ChegadaPedidoSobEncomendaDataSet>.Sucesso(this);
        }

        public string ObterConsultaPrincipal()
        {
            // The fixed joins and base WHERE come first. Each optional filter after them is
            // appended as its own line starting with AND, so the filters can be added in any
            // combination.
            var sql = new StringBuilder();
            sql.AppendLine("SELECT PED.NUMPED, IT.CODPRO, PR.DESCR, CP.DESCRICAOLONGA, RP.QUANTIDADE,");
            sql.AppendLine("CL.NOME AS NOMECLIENTE, VE.NOME AS VENDEDOR, IT.FILIAL AS FILIALVENDA, IT.FILIALRETIRADA,");
            // EntregaMenor is selected as an empty literal so the key exists in every row for the
            // mapping in _Carregar.
            sql.AppendLine("RP.NUMPEDCOMPRA, PF.FILIAL AS FILIALCOMPRA, IT.DTPREVENT, ITF.DTPREVREC, '' AS EntregaMenor");

            sql.AppendLine("FROM PEDICLICAD PED");
            sql.AppendLine("JOIN ITEMCLICAD IT ON IT.NUMPED = PED.NUMPED");
            sql.AppendLine("JOIN PRODUTOCAD PR ON PR.CODPRO = IT.CODPRO");
            sql.AppendLine("JOIN CLIENTECAD CL ON CL.OID = PED.CODCLIE");
            sql.AppendLine("JOIN VENDEDOCAD VE ON VE.CODVEND = PED.CODVEND");
            sql.AppendLine("JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = PR.CODPRO");
            sql.AppendLine("JOIN ITEMCLICOMPLEMENTO ITC ON ITC.NUMPED = IT.NUMPED AND ITC.RITEM = IT.ITEM");
            sql.AppendLine("JOIN RELACIONAPEDIDOCOMPRAORCAMENTO RP ON RP.ITEMVENDA = IT.ITEM");
            sql.AppendLine("JOIN PEDIFORCAD PF ON PF.NUMPED = RP.NUMPEDCOMPRA");
            sql.AppendLine("JOIN ITEMFORCAD ITF ON ITF.NUMPED = RP.NUMPEDCOMPRA AND ITF.ITEM = RP.ITEMCOMPRA");
            // TMP1 gathers (order, product, arrival date) tuples from three sources: entry invoice
            // items by their own NUMPED, conference lists linked to entry invoices, and invoice
            // items tied to purchase order items through AtendePedidoCompra. Each branch keeps
            // invoices with ATUALIZ = 1 and no cancel date. It also drops invoices that appear as
            // NUMORDDEV on an ITNFSAICAD line with the same product and quantity. UNION removes
            // duplicate tuples across the branches.
            sql.AppendLine("LEFT JOIN (");
            sql.AppendLine("    SELECT IT1.NUMPED, IT1.CODPRO, IT1.DTCHEG");
            sql.AppendLine("    FROM NFENTRACAD NF1");
            sql.AppendLine("    JOIN ITNFENTCAD IT1 ON IT1.NUMORD = NF1.NUMORD");
            sql.AppendLine("    WHERE NF1.ATUALIZ = 1 AND NF1.DTCANCEL IS NULL");
            sql.AppendLine("    AND NF1.NUMORD NOT IN (SELECT IFS.NUMORDDEV FROM ITNFSAICAD IFS WHERE IFS.CODPRO = IT1.CODPRO AND IFS.NUMORDDEV = NF1.NUMORD AND IFS.QUANT = IT1.QUANT)");
            sql.AppendLine("    UNION");
            sql.AppendLine("    SELECT CL.NUMPED, CL.CODPRO, NF2.DTCHEG");
            sql.AppendLine("    FROM ConferePedidoLista CL");
            sql.AppendLine("    JOIN COMPLEMENTONFENTRA CF ON CF.NUMEROLISTACONFERENCIA = CL.NUMEROLISTA");
            sql.AppendLine("    JOIN NFENTRACAD NF2 ON NF2.NUMORD = CF.NUMORD");
            sql.AppendLine("    JOIN ITNFENTCAD IT2 ON IT2.NUMORD = NF2.NUMORD");
            sql.AppendLine("    WHERE NF2.ATUALIZ = 1 AND NF2.DTCANCEL IS NULL");
            sql.AppendLine("    AND NF2.NUMORD NOT IN (SELECT IFS1.NUMORDDEV FROM ITNFSAICAD IFS1 WHERE IFS1.CODPRO = IT2.CODPRO AND IFS1.NUMORDDEV = NF2.NUMORD AND IFS1.QUANT = IT2.QUANT)");
            sql.AppendLine("    UNION");
            sql.AppendLine("    SELECT AP.NumeroPedido AS NUMPED, IT3.CODPRO, NF3.DTCHEG");
            sql.AppendLine("    FROM NFENTRACAD NF3");
            sql.AppendLine("    JOIN ITNFENTCAD IT3 ON IT3.NUMORD = NF3.NUMORD");
            sql.AppendLine("    JOIN AtendePedidoCompra AP ON IT3.NUMORD = AP.NumeroNota AND IT3.Item = AP.ItemNota");
            sql.AppendLine("    JOIN RelacionaPedidoCompraOrcamento RP ON AP.NumeroPedido = RP.NumpedCompra AND AP.ItemPedido = RP.ItemCompra");
            sql.AppendLine("    WHERE NF3.ATUALIZ = 1 AND NF3.DTCANCEL IS NULL");
            sql.AppendLine("    AND NF3.NUMORD NOT IN (SELECT IFS2.NUMORDDEV FROM ITNFSAICAD IFS2 WHERE IFS2.CODPRO = IT3.CODPRO AND IFS2.NUMORDDEV = NF3.NUMORD AND IFS2.QUANT = IT3.QUANT)");
            // Because this is a LEFT JOIN, items with no arrival are kept with null TMP1 columns.
            // The received-goods filter relies on those nulls, and the date filters drop such rows
            // because comparisons with NULL are not true.
            sql.AppendLine(") TMP1 ON TMP1.CODPRO = ITF.CODPRO AND TMP1.NUMPED = RP.NUMPEDCOMPRA");
            sql.AppendLine("WHERE ITC.ENCOMENDA > 0 AND PED.SITVEN = '2' AND IT.SITFAT = 0");

            if (Vendedor.FiltroPreenchido())
            {
                // Single quotes in the seller code are doubled, so the value stays inside one SQL
                // string literal.
                sql.AppendLine($"AND PED.CODVEND = '{Vendedor.Valor?.Replace("'", "''")}'");
            }

            if (ListaFiliaisDeVenda.FiltroPreenchido())
            {
                sql.AppendLine($"AND {ListaFiliaisDeVenda.ToSqlWhere("IT.FILIAL")}");
            }

            if (ListaFiliaisDeRetirada.FiltroPreenchido())
            {
                // A row matches if its pickup branch is in the list, or if its pickup branch is
                // blank and its sale branch is in the list. For example, with the list {01}, an
                // item sold at 01 with an empty FILIALRETIRADA matches, and so does an item sold
                // at 02 for pickup at 01.
                sql.AppendLine("AND (");
                sql.AppendLine(ListaFiliaisDeRetirada.ToSqlWhere("IT.FILIALRETIRADA"));
                sql.AppendLine("OR (");
                sql.AppendLine(ListaFiliaisDeRetirada.ToSqlWhere("IT.FILIAL"));
                sql.AppendLine("AND IT.FILIALRETIRADA = '')");
                sql.AppendLine(")");
            }

            if (MercadoriasRecebidas.FiltroPreenchido())
            {
                // "N" keeps items with no arrival found; any other filled value keeps only items
                // that have one.
                var filtro = MercadoriasRecebidas.Valor == "N" ? " IS NULL" : " IS NOT NULL";
                sql.AppendLine($"AND TMP1.CODPRO {filtro}");
            }

            if (DataInicialChegada.FiltroPreenchido())
            {
                // The SQL bounds are added when FiltroPreenchido is true, while the period text in
                // _InicializaParametros checks FiltroDefinido instead.
                sql.AppendLine($"AND {DataInicialChegada.ToSqlWhere("TMP1.DTCHEG")}");
            }

            if (DataFinalChegada.FiltroPreenchido())
            {
                sql.AppendLine($"AND {DataFinalChegada.ToSqlWhere("TMP1.DTCHEG")}");
            }

            sql.AppendLine("ORDER BY PED.NUMPED, IT.CODPRO");

            return sql.ToString();
        }
        #endregion Declared
        #endregion Methods

        /// <summary>
        /// Orcamento holds the sales order NUMPED, and EntregaMenor is either empty or "X" after
        /// _Carregar.
        /// </summary>
        public sealed class ObjetoFinalChegadaPedidoSobEncomenda
        {
            public decimal Orcamento { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public string Cliente { get; set; }
            public string Vendedor { get; set; }
            public string FilialVenda { get; set; }
            public string FilialRetirada { get; set; }
            public string FilialCompra { get; set; }
            public DateTime? PrevisaoDeEntrega { get; set; }
            public DateTime? PrevisaoDeChegada { get; set; }
            public string EntregaMenor { get; set; }
        }
    }
}
