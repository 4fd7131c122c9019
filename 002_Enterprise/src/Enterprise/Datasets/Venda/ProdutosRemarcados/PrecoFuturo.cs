/*
 * Builds a report of products with a future sale price. Typed filters are copied from the request
 * object, turned into text for the report header and turned into SQL WHERE conditions. _Carregar
 * reads two system parameters and builds one raw SQL query. The query's joins, columns, grouping
 * and ordering switch on whether a sales-area list was given. It runs the query and maps each
 * dictionary row to ObjetoFinalProdutoRemarcadoPrecoDeFuturo with computed percentages.
 * ObterConsultaPrincipal and ObterWhere both test FiltroDefinido(ListaAreaDeVenda), and they must
 * agree: the WHERE clause then uses AP columns that exist only when the AREAPRECAD join is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.EntityFrameworkCore;
using GalraRo.Core;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros;
using System.ComponentModel;
namespace Enterprise.Datasets.Venda.ProdutosRemarcados
{
    [Relatorio("R002F")]
    public class PrecoFuturoDataSet : Dataset<PrecoFuturoDataSet>
    {
        public PrecoFuturoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR002F filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "18";
        }

        #region Filtros 

        /// <summary>
        /// Built from both the operator text and the value, so ObterWhere can check the operator
        /// against OperadoresComparacaoSql before writing it into SQL.
        /// </summary>
        public Filtro<string> ClasseProduto { get; set; }

        /// <summary>
        /// Raw operator text kept apart from ClasseProduto; ObterWhere trims it and accepts it only
        /// if it is in OperadoresComparacaoSql.
        /// </summary>
        public string CondicaoFiltroClasseProduto { get; set; }

        public FiltroIgual<string> CodigoFilial { get; set; }

        public FiltroMaiorOuIgual<DateTime?> DataInicialPrecoFuturo { get; set; }

        public FiltroMenorOuIgual<DateTime?> DataFinalPrecoFuturo { get; set; }

        public FiltroMaiorOuIgual<DateTime?> DataInicialUltimaCompra { get; set; }

        public FiltroMenorOuIgual<DateTime?> DataFinalUltimaCompra { get; set; }

        public FiltroIgual<string> ImprimirCodigoProdutoOuCodFabricante { get; set; }
        /// <summary>
        /// A plain enum rather than a filter object, so it always has a value; an unset value of 0
        /// falls to the default ordering by DESCR.
        /// </summary>
        public TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo Ordenacao { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        public FiltroIn<int[]> ListaCodigoFornecedor { get; set; }

        public FiltroIn<string[]> ListaCodigoProduto { get; set; }

        public FiltroIn<int[]> ListaAreaDeVenda { get; set; }

        #endregion

        #region Parâmetros

        [Parametro]
        public string ParamClasseProduto { get; set; }

        [Parametro]
        public string ParamCodigoFilial { get; set; }

        [Parametro]
        public string ParamPeriodoData { get; set; }

        [Parametro]
        public string ParamPeriodoDataUltimaCompra { get; set; }

        [Parametro]
        public string ParamOrdenacao { get; set; }

        [Parametro]
        public string ParamImprimirCodigoProdutoOuCodFabricante { get; set; }

        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }

        [Parametro]
        public string ParamSelecionouCodigoFornecedor { get; set; }

        [Parametro]
        public string ParamSelecionouCodigoProduto { get; set; }

        [Parametro]
        public string ParamSelecionouAreaDeVenda { get; set; }

        [Parametro]
        public string ParamListaAreaDeVenda { get; set; }

        [Parametro]
        public string ParamListaCodigoFornecedor { get; set; }

        [Parametro]
        public string ParamListaCodigoProduto { get; set; }


        #endregion

        /// <summary>
        /// Performs no checks: it always succeeds and reports no error.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Wraps each raw value from the request in its filter type; the cast throws
        /// InvalidCastException if Filtros is not a FiltrosRelatorioR002F. The three list filters
        /// get dbContext, unlike the scalar ones.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtrosTipado = (FiltrosRelatorioR002F)Filtros;

            ListaAreaDeVenda = new FiltroIn<int[]>(filtrosTipado.ListaAreaDeVenda, dbContext);
            ListaCodigoProduto = new FiltroIn<string[]>(filtrosTipado.ListaCodigoProduto, dbContext);
            ListaCodigoFornecedor = new FiltroIn<int[]>(filtrosTipado.ListaCodigoFornecedor, dbContext);

            DataInicialPrecoFuturo = new FiltroMaiorOuIgual<DateTime?>(filtrosTipado.DataInicialPrecoFuturo);
            DataFinalPrecoFuturo = new FiltroMenorOuIgual<DateTime?>(filtrosTipado.DataFinalPrecoFuturo);
            DataInicialUltimaCompra = new FiltroMaiorOuIgual<DateTime?>(filtrosTipado.DataInicialUltimaCompra);
            DataFinalUltimaCompra = new FiltroMenorOuIgual<DateTime?>(filtrosTipado.DataFinalUltimaCompra);
            CodigoFilial = new FiltroIgual<string>(filtrosTipado.CodigoFilial);
            ImprimirCodigoProdutoOuCodFabricante = new FiltroIgual<string>(filtrosTipado.ImprimirCodigoProdutoOuCodFabricante);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtrosTipado.ImprimirDescricaoLonga);
            CondicaoFiltroClasseProduto = filtrosTipado.CondicaoFiltroClasseProduto;
            ClasseProduto = new Filtro<string>(filtrosTipado.CondicaoFiltroClasseProduto, filtrosTipado.ClasseProduto);

            Ordenacao = filtrosTipado.Ordenacao;

        }

        /// <summary>
        /// Reads the filter objects created in _InicializaFiltros, so those must already exist;
        /// every value here is header text, with "Não" meaning the filter was not used.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // A list counts as selected only when it is filled and has at least one element, so an
            // empty array reads as "Não".
            ParamSelecionouAreaDeVenda = ListaAreaDeVenda.FiltroPreenchido() && ListaAreaDeVenda.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouCodigoFornecedor = ListaCodigoFornecedor.FiltroPreenchido() && ListaCodigoFornecedor.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouCodigoProduto = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor.Any() ? "Sim" : "Não";
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
            ParamOrdenacao = Ordenacao.GetEnumDescription();
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // Upper-cases the choice, so "c" or "f" also match; any other value, including null,
            // gives "Não".
            ParamImprimirCodigoProdutoOuCodFabricante =  ImprimirCodigoProdutoOuCodFabricante.Valor?.ToUpper() == "C" ? "Código Interno" :  ImprimirCodigoProdutoOuCodFabricante.Valor?.ToUpper() == "F" ? "Código Fabricante" : "Não";


            // Either date may be missing, and the missing side prints as a __/__/____ placeholder;
            // with both set it reads, for example, "01/03/2024 até 31/03/2024".
            if (FiltroDefinido(DataInicialPrecoFuturo) && FiltroDefinido(DataFinalPrecoFuturo))
            {
                ParamPeriodoData = $"{DataInicialPrecoFuturo.Valor:dd/MM/yyyy} até {DataFinalPrecoFuturo.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialPrecoFuturo))
            {
                ParamPeriodoData = $"{DataInicialPrecoFuturo.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalPrecoFuturo))
            {
                ParamPeriodoData = $"__/__/____ até {DataFinalPrecoFuturo.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodoData = $"__/__/____ até __/__/____";
            }

            if (FiltroDefinido(DataInicialUltimaCompra) && FiltroDefinido(DataFinalUltimaCompra))
            {
                ParamPeriodoDataUltimaCompra = $"{DataInicialUltimaCompra.Valor:dd/MM/yyyy} até {DataFinalUltimaCompra.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicialUltimaCompra))
            {
                ParamPeriodoDataUltimaCompra = $"{DataInicialUltimaCompra.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinalUltimaCompra))
            {
                ParamPeriodoDataUltimaCompra = $"__/__/____ até {DataFinalUltimaCompra.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodoDataUltimaCompra = $"__/__/____ até __/__/____";
            }

            // Any() on a string checks that it has at least one character, so an empty class value
            // reads as "Não"; otherwise the operator and the value are shown, as in "= 01".
            ParamClasseProduto = ClasseProduto.FiltroPreenchido() && ClasseProduto.Valor.Any() ? $"{ClasseProduto.Operador} {ClasseProduto.Valor}" : "Não";

            // Depends on the ParamSelecionou values computed above, so these lines must stay after
            // them; names are looked up in the database only when a list was selected.
            ParamListaAreaDeVenda = ParamSelecionouAreaDeVenda == "Não" ? "Não" : MontarListaFiltro.NomesAreasDeVendas(dbContext, ListaAreaDeVenda);
            ParamListaCodigoFornecedor = ParamSelecionouCodigoFornecedor == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, ListaCodigoFornecedor);
            ParamListaCodigoProduto = ParamSelecionouCodigoProduto == "Não" ? "Não" : MontarListaFiltro.CodigosInternosProdutos(dbContext, ListaCodigoProduto);
        }

        public override ResultadoOperacao<PrecoFuturoDataSet> _Carregar()
        {
            // Both parameters are read once per load rather than once per row; cost columns are
            // zeroed below when the user is blocked.
            var paramSubstituirMarkupPorMargem = ParamSubstituirMarkupPorMargem(1, dbContext);
            var paramBloquearAcessoCustoRelatorio = ParamBloqueiaAcessoCustoRelatorioProdutosRemarcados(ParametrosImutaveis.OidUsuario, dbContext);
            // The same test also decides, in ObterWhere, which date column is filtered and whether
            // AP.AREAVEND is filtered, so query and mapping stay consistent.
            var listaAreaVenda = FiltroDefinido(ListaAreaDeVenda);
            var sql = ObterConsultaPrincipal(listaAreaVenda);

            // Each row is a column-name dictionary. Missing or null values read as 0 or "", and
            // the zero guards then make a percentage 0. DiferencaPercentual with PRECOVEN 10 and
            // PREVENFUT 12 gives (12-10)/10*100 = 20. MarkupAtual with PRECOCOMP 7 gives 30 in
            // margin mode ((10-7)/10*100, rounded to 3 places, truncated to 2) and 42.857…
            // otherwise ((10-7)/7*100).
            var resultadosBrutos = ExecutarSQL.DictAsObject(sql, dbContext);

            // Produto is the internal code only for "C", otherwise the manufacturer code.
            // MarkupFuturoPrecoLista with PREVENFUT 12 and VALORCOMPRA 8 gives (12/8-1)*100 = 50.
            // MarkUp reads MARKUP when there is an area list: with 50 in margin mode, 50/150*100 →
            // 33.333 → 33.33. Without an area list it reads MARGEMLUC: 25 stays 25 in margin mode,
            // or becomes 25/75*100 → 33.33 as a markup.
            var objetos = resultadosBrutos.Select(row => new ObjetoFinalProdutoRemarcadoPrecoDeFuturo
            {
                Produto            = ImprimirCodigoProdutoOuCodFabricante.Valor?.ToUpper() == "C" ? GetStringValue(row, "CODPRO") : GetStringValue(row, "CODPROFABRICANTE"),
                DescricaoProduto   = GetStringValue(row, "DESCR"),
                ClasseProduto      = GetStringValue(row, "CLASPROD"),
                CodigoFabricante   = GetStringValue(row, "CODPROFABRICANTE"),
                SubstituirMarkupPorMargem = paramSubstituirMarkupPorMargem,
                BloquearAcessoCustoRelatorio = paramBloquearAcessoCustoRelatorio,
                PrecoCompra        = !paramBloquearAcessoCustoRelatorio ? GetDecimalValue(row, "PRECOCOMP") : 0,
                PrecoVenda         = GetDecimalValue(row, "PRECOVEN"),
                PrecoFuturo        = GetDecimalValue(row, "PREVENFUT"),
                DiferencaPercentual = (GetDecimalValue(row, "PRECOVEN") != 0 && GetDecimalValue(row, "PREVENFUT") != 0)
                    ? ((GetDecimalValue(row, "PREVENFUT") - GetDecimalValue(row, "PRECOVEN")) / GetDecimalValue(row, "PRECOVEN") * 100) : 0,
                MarkupAtual = (GetDecimalValue(row, "PRECOCOMP") != 0 && GetDecimalValue(row, "PRECOVEN") != 0)
                    ? (paramSubstituirMarkupPorMargem ? Trunca(Math.Round((GetDecimalValue(row, "PRECOVEN") - GetDecimalValue(row, "PRECOCOMP")) / GetDecimalValue(row, "PRECOVEN") * 100, 3), 2) : (GetDecimalValue(row, "PRECOVEN") - GetDecimalValue(row, "PRECOCOMP")) / GetDecimalValue(row, "PRECOCOMP") * 100) : 0,
                MarkupFuturoPrecoLista = (GetDecimalValue(row, "PREVENFUT") != 0 && GetDecimalValue(row, "VALORCOMPRA") != 0)
                    ? Math.Round((GetDecimalValue(row, "PREVENFUT") / GetDecimalValue(row, "VALORCOMPRA") - 1) * 100, 2) : 0,
                MarkUp = (listaAreaVenda) 
                    ? (paramSubstituirMarkupPorMargem ? Trunca(Math.Round(GetDecimalValue(row, "MARKUP") / (100 + GetDecimalValue(row, "MARKUP")) * 100, 3), 2) : GetDecimalValue(row, "MARKUP"))
                    : (paramSubstituirMarkupPorMargem ? Trunca(Math.Round(GetDecimalValue(row, "MARGEMLUC"), 3), 2) : Trunca(GetDecimalValue(row, "MARGEMLUC") / (100 - GetDecimalValue(row, "MARGEMLUC")) * 100, 2)),
                MarkupFuturo = (GetDecimalValue(row, "PRECOCOMP") != 0 && GetDecimalValue(row, "PREVENFUT") != 0)
                    ? (paramSubstituirMarkupPorMargem ? Trunca(Math.Round((GetDecimalValue(row, "PREVENFUT") - GetDecimalValue(row, "PRECOCOMP")) / GetDecimalValue(row, "PREVENFUT") * 100, 3), 2) : (GetDecimalValue(row, "PREVENFUT") - GetDecimalValue(row, "PRECOCOMP")) / GetDecimalValue(row, "PRECOCOMP") * 100) : 0,
                ValorCompra = !paramBloquearAcessoCustoRelatorio ? GetDecimalValue(row, "VALORCOMPRA"): 0,
                CodigoFornecedor = GetStringValue(row, "CODFOR"),
                NomeFornecedor = GetStringValue(row, "NOMEFOR"),
                AreaVenda = GetStringValue(row, "NOMEAREA")
            }).ToList();

            // Exposes the mapped rows as the dataset's data; the method returns success even when
            // the query returns no rows.
            Dados = objetos;

            return ResultadoOperacao<PrecoFuturoDataSet>.Sucesso(this);
        }

        public string ObterConsultaPrincipal(bool listaAreaVenda)
        {
            // The long description comes from the COMPLEMENTOPRODUTO join (CP); either way the
            // column is aliased DESCR, so ordering and mapping use one name.
            var filialDescricao = ImprimirDescricaoLonga.Valor == "S" ? "CP.DESCRICAOLONGA" : "PR.DESCR";
            // Adds a minimum validity date to the subquery that picks the PESQUISA row for the PE
            // join, and only when the supplier filter is set.
            var dataFinalPreco = FiltroDefinido(ListaCodigoFornecedor) ? "AND PQ.VALIDADE >= " + SqlHelper.FormatarValorSql(DataFinalPrecoFuturo.Valor) : "";
            // VALORCOMPRA comes from the newest PESQUISA row for the product and supplier, ordered
            // by CRIADOEM and then OID as tie-break. With an area list the query joins AREAPRECAD
            // and ITEM, takes price columns from AP, and groups and orders first by area name.
            // Without one, the prices come from PRODUTOCAD.
            var query = $@"SELECT {filialDescricao} AS DESCR, PR.CODPRO, PR.DV, PR.CODINTERNO, PR.CLASPROD, PR.PRECOCOMP, PR.CODFOR, ITEMFILEST.FILIAL, {(listaAreaVenda ? "IT.NOME AS NOMEAREA, AP.PRECOVEN, AP.PREVENFUT, AP.MARKUP, AP.DTPREVENFUT" : "PR.PRECOVEN, PR.PREVENFUT, PR.MARGEMLUC, PR.DTPREVENF")}, (SELECT NOME FROM ITEM WHERE OID=PR.CODFOR) AS NOMEFOR,
            (SELECT TOP 1 VALORCOMPRA 
            FROM PESQUISA PQ 
            WHERE PQ.CODIGOEXTERNO = PR.CODPRO AND PQ.RFORNECEDOR = PR.CODFOR 
            ORDER BY CRIADOEM DESC, OID DESC) AS VALORCOMPRA,
            (SELECT CODPROFABRICANTE 
            FROM COMPLEMENTOPRODUTO CP 
            WHERE CP.CODPRO = PR.CODPRO) AS CODPROFABRICANTE
                    FROM PRODUTOCAD PR
                    LEFT JOIN ITEMFILEST ON PR.CODPRO = ITEMFILEST.CODPRO
                    LEFT JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = PR.CODPRO
                    LEFT JOIN PESQUISA PE ON PE.CODIGOEXTERNO = PR.CODPRO
                    AND PE.OID IN (SELECT TOP 1 PQ.OID FROM PESQUISA PQ WHERE PQ.CODIGOEXTERNO = PR.CODPRO AND PQ.RFORNECEDOR = PR.CODFOR {dataFinalPreco} ORDER BY PQ.CRIADOEM DESC, PQ.OID DESC)
                    { (listaAreaVenda ? "JOIN AREAPRECAD AP ON PR.CODPRO=AP.CODPRO JOIN ITEM IT ON AP.AREAVEND=IT.OID" : "")}
                    {ObterWhere()}
                    {(listaAreaVenda ? "GROUP BY "+ filialDescricao + ", IT.NOME, PR.CODPRO, PR.DV, PR.CODINTERNO, PR.CLASPROD, AP.PRECOVEN, AP.PREVENFUT, \r\n            PR.CODFOR, AP.MARKUP, PR.PRECOCOMP, AP.DTPREVENFUT, ITEMFILEST.FILIAL" : "")}
                    {(listaAreaVenda ? "ORDER BY NOMEAREA, "+ ObterColunaOrdenacao(Ordenacao) : "ORDER BY "+ ObterColunaOrdenacao(Ordenacao))}";
            return query;
        }

        /// <summary>
        /// Case-insensitive, so "like" and "not like" are accepted as well; any other operator text
        /// makes ObterWhere throw.
        /// </summary>
        private static readonly HashSet<string> OperadoresComparacaoSql = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "=", "<>", "!=", "<", ">", "<=", ">=", "LIKE", "NOT LIKE"
        };

        /// <summary>
        /// Collects one condition per defined filter and joins them with AND; the AP.AREAVEND
        /// condition depends on the AREAPRECAD join that ObterConsultaPrincipal adds for the same
        /// flag.
        /// </summary>
        public string ObterWhere()
        {
            var listaFiltros = new List<string>();


            if (FiltroDefinido(CodigoFilial))
            {
                listaFiltros.Add(CodigoFilial.ToSqlWhere("ITEMFILEST.FILIAL"));
            }
            if (FiltroDefinido(ClasseProduto))
            {
                // A null operator becomes an empty string, which is not in the set, so the filter
                // throws ArgumentException instead of producing SQL.
                var operadorClasseProduto = CondicaoFiltroClasseProduto?.Trim() ?? string.Empty;
                if (!OperadoresComparacaoSql.Contains(operadorClasseProduto))
                {
                    throw new ArgumentException("Condição de filtro de classe de produto inválida.");
                }
                // Compares a prefix of the class code whose length is that of the trimmed value: a
                // value "01 " gives LEFT(PR.CLASPROD, 2) compared with the formatted value.
                listaFiltros.Add($"LEFT(PR.CLASPROD, {ClasseProduto.Valor.Trim().Length}) {operadorClasseProduto} {ClasseProduto.ToStringSqlValor()}");
            }
            if (FiltroDefinido(ListaCodigoFornecedor))
            {
                listaFiltros.Add(ListaCodigoFornecedor.ToSqlWhere("PR.CODFOR"));
            }
            if (FiltroDefinido(ListaCodigoProduto))
            {
                listaFiltros.Add(ListaCodigoProduto.ToSqlWhere("PR.CODPRO"));
            }
            if (FiltroDefinido(DataInicialPrecoFuturo))
            {
                // The future-price date lives in AP.DTPREVENFUT when area prices are joined,
                // otherwise in PR.DTPREVENF.
                listaFiltros.Add(DataInicialPrecoFuturo.ToSqlWhere(FiltroDefinido(ListaAreaDeVenda) ? "AP.DTPREVENFUT" : "PR.DTPREVENF"));
            }
            if (FiltroDefinido(DataFinalPrecoFuturo))
            {
                listaFiltros.Add(DataFinalPrecoFuturo.ToSqlWhere(FiltroDefinido(ListaAreaDeVenda) ? "AP.DTPREVENFUT" : "PR.DTPREVENF"));
            }
            if (FiltroDefinido(DataInicialUltimaCompra))
            {
                listaFiltros.Add(DataInicialUltimaCompra.ToSqlWhere("PR.DTULTCOMP"));
            }
            if (FiltroDefinido(DataFinalUltimaCompra))
            {
                listaFiltros.Add(DataFinalUltimaCompra.ToSqlWhere("PR.DTULTCOMP"));
            }
            if (FiltroDefinido(ListaAreaDeVenda))
            {
                listaFiltros.Add(ListaAreaDeVenda.ToSqlWhere("AP.AREAVEND"));
            }

            // With no filters the query gets no WHERE clause and returns every matching joined
            // row.
            if (!listaFiltros.Any())
            {
                return string.Empty;
            }

            return $" WHERE {string.Join(Environment.NewLine + " AND ", listaFiltros)}";
        }

        /// <summary>
        /// Returns column aliases from the SELECT list, appended after ORDER BY (and after NOMEAREA
        /// when there is an area list); name ordering adds DESCR to break ties.
        /// </summary>
        public string ObterColunaOrdenacao(TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo tipo)
        {
            switch (tipo)
            {
                case TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo.Alfabetica:
                    return "DESCR";
                case TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo.Classe:
                    return "CLASPROD, DESCR";
                case TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo.Forncedor:
                    return "NOMEFOR, DESCR";
                case TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo.Codigo:
                    // Compares with the exact "C", without upper-casing; any other value orders by
                    // CODINTERNO.
                    return ImprimirCodigoProdutoOuCodFabricante.Valor == "C" ? "CODPRO": "CODINTERNO" ;
                case TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo.Referencia:
                    return "CODINTERNO";
                default:
                    return "DESCR";
            }
        }
        #region Metodo
        /// <summary>
        /// Reads the general setting for item 1; a missing result or any value other than "S" gives
        /// false, which keeps markup-over-cost formulas.
        /// </summary>
        private static bool ParamSubstituirMarkupPorMargem(int oidGeral, EnterpriseDBContext dbContext)
        {

            var parametro = new ObterParametroInput()
            {
                NomeInterno = NucleoComercial.Geral.SUBSTITUIR_MARKUP_POR_MARGEM,
                OidItem = oidGeral
            };

            return new ObterParametros().Executar(parametro, dbContext, true)?.Resultado?.Valor == "S" ? true : false;

        }
        /// <summary>
        /// A per-user setting keyed by the user's oid; true only when its value is "S", which
        /// zeroes PrecoCompra and ValorCompra in the output.
        /// </summary>
        public static bool ParamBloqueiaAcessoCustoRelatorioProdutosRemarcados(int oidUsuario, EnterpriseDBContext dbContext)
        {
            var parametro = new ObterParametroInput()
            {
                NomeInterno = NucleoComercial.Usuario.BLOQUEIA_ACESSO_CUSTO_RELATORIO_PRODUTOS_REMARCADOS,
                OidItem = oidUsuario
            };

            return new ObterParametros().Executar(parametro, dbContext, true)?.Resultado?.Valor == "S" ? true : false;
        }
        /// <summary>
        /// Cuts digits rather than rounding, toward zero: 12.3456 with 2 gives 1234.56 → 1234 →
        /// 12.34, and -1.239 gives -1.23. Zero or negative decimals truncate to an integer.
        /// </summary>
        private static decimal Trunca(decimal valor, int decimais)
        {
            if (decimais <= 0)
                return Math.Truncate(valor);

            decimal fator = (decimal)Math.Pow(10, decimais);

            return Math.Truncate(valor * fator) / fator;

        }
        private static string FormatarValor(decimal valor)
        {
            return valor.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
        }
        /// <summary>
        /// Missing keys and null values become "", and values are trimmed, so padded text columns
        /// compare and display without spaces.
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? row[key].ToString().Trim() : "";
        }

        /// <summary>
        /// Missing keys and null values become 0, which the zero checks in _Carregar treat as "no
        /// price" and map to a percentage of 0.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToDecimal(row[key]) : 0m;
        }

        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToInt32(row[key]) : 0;
        }

        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToDateTime(row[key]) : null;
        }
        #endregion

        #region Objetos
        /// <summary>
        /// One output line of the report; cost fields hold 0 when BloquearAcessoCustoRelatorio is
        /// true, and AreaVenda is "" without an area list.
        /// </summary>
        public sealed class ObjetoFinalProdutoRemarcadoPrecoDeFuturo
        {
            public string Produto { get; set; }
            public string ClasseProduto { get; set; }
            public string CodigoFabricante { get; set; }
            public string DescricaoProduto { get; set; }
            public bool SubstituirMarkupPorMargem  { get; set; }
            public bool BloquearAcessoCustoRelatorio { get; set; }
            public decimal PrecoCompra { get; set; }
            public decimal PrecoVenda { get; set; }
            public string NomeFornecedor { get; set; }
            public string CodigoFornecedor { get; set; }
            public decimal DiferencaPercentual { get; set; }
            public decimal PrecoFuturo { get; set; }
            public decimal MarkupAtual { get; set; }
            public decimal MarkupFuturoPrecoLista { get; set; }
            public decimal MarkupFuturo { get; set; }
            public decimal MarkUp { get; set; }
            public decimal ValorCompra { get; set; }
            public string AreaVenda { get; set; }
        }
        /// <summary>
        /// The Description texts are what GetEnumDescription puts in ParamOrdenacao; the numeric
        /// values start at 1, so 0 is not a named member.
        /// </summary>
        public enum TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo
        {
            [Description("Ordem Alfabética")]
            Alfabetica = 1,

            [Description("Ordem de Classe")]
            Classe = 2,

            [Description("Ordem de Fornecedor")]
            Forncedor = 3,

            [Description("Ordem de Código")]
            Codigo = 4,

            [Description("Ordem de Referência")]
            Referencia = 5,
        }
        #endregion
    }
}
