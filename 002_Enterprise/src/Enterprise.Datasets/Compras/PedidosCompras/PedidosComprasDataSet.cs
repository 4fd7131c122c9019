/*
 * Builds a purchase-order report. The input filter record is wrapped in filter objects, turned
 * into readable parameter strings, and used to compose a WHERE and ORDER BY that are appended to a
 * fixed SELECT over order headers joined to items, products, representatives, TPO and suppliers.
 * _Carregar runs that query and maps each row to ObjetoFinalPedidosCompras. In the Sintetico mode
 * it keeps one row per order, then fills a reference column. A second query loads installments and
 * attaches them as text to each order. The filter properties stay null until _InicializaFiltros
 * runs, and both _InicializaParametros and _Carregar dereference them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using GalraRo.Core;

namespace Enterprise.Datasets.Compras.PedidosCompras
{
    public class PedidosComprasDataSet : Dataset<PedidosComprasDataSet>
    {
        /// <summary>
        /// The joins are LEFT, but in Analitico mode ClausulaWhere adds IT.NUMPED = PD.NUMPED and
        /// PR.CODPRO = IT.CODPRO, which drops headers with no item or product. ARECEBER is quantity
        /// minus received minus cancelled: 10 ordered, 4 received and 1 cancelled give 5.
        /// VALOREMABERTO is that 5 times PRECOUNITFINAL. VALORIPI is always the literal 0. LOCALIZ
        /// takes MAX(CLASLOC) so each row gets a single location per product and branch. The
        /// trailing space lets the WHERE clause be appended.
        /// </summary>
        private const string ConsultaBase = @"SELECT PD.FILIAL,
                     PD.NUMPED,
                     PD.DTPEDIDO,
                     PD.DTPREVREC,
                     PD.CODFOR,
                     PD.VALPED,
                     PD.VALENTRAD,
                     PD.TPO,
                     TPO.NOME as DESCRICAO_TPO,
                     PD.CODREP,
                     RC.NOME AS REPRESENTANTE,
                     PD.OBS,
                     PD.OBS2,
                     PD.OBS3,
                     PR.MODELO,
                     CP.DESCRICAOLONGA,
                     CP.CODPROFABRICANTE,
	                 FC.NOME AS NOMEFOR,
                     FC.CGC AS CGCFOR,
                     (SELECT MAX(CLASLOC)
                      FROM PRODUTOLOCALFILIAL
                      WHERE PRODUTOLOCALFILIAL.CODPRO = PR.CODPRO
                      AND PRODUTOLOCALFILIAL.FILIAL = PD.FILIAL) LOCALIZ,
	                 IT.UNID,
                     IT.QUANT,
                     IT.QUANTREC,
                     IT.QUANTCAN,
                     (IT.QUANT-IT.QUANTREC-IT.QUANTCAN) ARECEBER,
                     IT.VALDESC,
                     IT.PRECO,
                     IT.PRECOUNITFINAL,
                     (IT.QUANT * IT.PRECOUNITFINAL) as VALORITEM,
                     ((IT.QUANT-IT.QUANTREC-IT.QUANTCAN) * IT.PRECOUNITFINAL) as VALOREMABERTO,
                     0 VALORIPI,
                     PR.CODPRO,
                     PR.DV,
                     PR.DESCR,
                     PR.CODINTERNO,
                     PR.FACONV3
            FROM PEDIFORCAD PD
                LEFT JOIN ITEMFORCAD IT ON IT.NUMPED = PD.NUMPED
                LEFT JOIN PRODUTOCAD PR ON PR.CODPRO = IT.CODPRO
                LEFT JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = PR.CODPRO
                LEFT JOIN REPRESECAD RC ON PD.CODREP = RC.CODREP
                LEFT join TPO_R TPO on pd.TPO = TPO.HIERARQUIANUMERO
                LEFT JOIN FORNECECAD FC ON FC.OID = PD.CODFOR ";

        /// <summary>
        /// The report type set here is overwritten in _InicializaFiltros by the value in the filter
        /// record.
        /// </summary>
        public PedidosComprasDataSet(
            EnterpriseDBContext dbContext,
            object filtros,
            ParametrosImutaveis parametrosImutaveis,
            EnumTipoDeRelatorioPedidosCompras tipoDeRelatorioPedidosCompras
        ) : base(dbContext, filtros, parametrosImutaveis, null)
        {
            TipoDeRelatorioPedidosCompras = tipoDeRelatorioPedidosCompras;
            CodigoMenuAcesso = "14";
        }

        /// <summary>
        /// Each value selects an ORDER BY in ClausulaOrdenacao, and its Description becomes
        /// ParamOrdenacaoRelatorioPedidosCompras. The default value 0 matches no member and yields
        /// no ORDER BY.
        /// </summary>
        public enum EnumOrdenacaoRelatorioPedidosCompras
        {
            [Description("Por Número")]
            PorNumero = 1,

            [Description("Por Fornecedor")]
            PorFornecedor = 2,

            [Description("Por Representante")]
            PorRepresentante = 3
        }

        /// <summary>
        /// Analitico keeps one row per item and enables the item join conditions and the item
        /// situation filter. Sintetico keeps only the first row of each order.
        /// </summary>
        public enum EnumTipoDeRelatorioPedidosCompras
        {
            [Description("Analítico")]
            Analitico = 1,

            [Description("Sintético")]
            Sintetico = 2,
        }

        /// <summary>
        /// Filtros must hold this record, because _InicializaFiltros casts to it directly.
        /// SituacaoDoItem is only acted on when it is "EM ABERTO", "ENTREGUES" or "CANCELADOS".
        /// ImprimirReferenciaModeloCodigoFabricante uses "R", "M" or "C", and
        /// ImprimirDescricaoLonga uses "S".
        /// </summary>
        public record FiltrosPedidosCompras
        {
            public EnumOrdenacaoRelatorioPedidosCompras OrdenacaoRelatorioPedidosCompras { get; set; }
            public string CodigoFilial { get; set; }
            public int[] Fornecedores { get; set; }
            public DateTime? DataInicial { get; set; }
            public DateTime? DataFinal { get; set; }
            public EnumTipoDeRelatorioPedidosCompras TipoDeRelatorioPedidosCompras { get; set; }
            public int? NumeroPedido { get; set; }
            public string[] Tpos { get; set; }
            public string SituacaoDoItem { get; set; }
            public string ImprimirReferenciaModeloCodigoFabricante { get; set; }
            public string ImprimirDescricaoLonga { get; set; }
        }

        /// <summary>
        /// One report row per order item, or per order in Sintetico mode. The internal members
        /// carry values read from the query, some of which feed the computed
        /// ReferenciaModeloCodigoFabricante.
        /// </summary>
        public sealed class ObjetoFinalPedidosCompras
        {
            public int Pedido { get; set; }
            public string Filial { get; set; }
            public string Tpo { get; set; }
            public string DescricaoTpo { get; set; }
            public DateTime? DataPedido { get; set; }
            public DateTime? DataPrevisaoRecebimento { get; set; }
            public string CgcFornecedor { get; set; }
            public string NomeFornecedor { get; set; }
            public string NomeRepresentante { get; set; }
            public decimal ValorPedido { get; set; }
            public string Observacao { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public string Unidade { get; set; }
            public string CodigoInterno { get; set; }
            public decimal Quantidade { get; set; }
            public decimal QuantidadeRecebida { get; set; }
            public decimal QuantidadeCancelada { get; set; }
            public decimal QuantidadeAReceber { get; set; }
            public decimal PrecoUnidadeFinal { get; set; }
            public decimal ValorItem { get; set; }
            public decimal ValorEmAberto { get; set; }
            public string Localizacao { get; set; }
            /// <summary>
            /// Stays null for orders that have no rows in PREVFORCAD.
            /// </summary>
            public string DescricaoParcelas { get; set; }
            internal int CodigoFornecedor { get; set; }
            internal decimal ValorEntrada { get; set; }
            internal string CodigoRepresentante { get; set; }
            internal string SegundaObservacao { get; set; }
            internal string TerceiraObservacao { get; set; }
            internal string Modelo { get; set; }
            internal string CodigoProdutoNoFabricante { get; set; }
            internal decimal ValorDesconto { get; set; }
            internal decimal Preco { get; set; }
            internal decimal ValorIpi { get; set; }
            internal string DigitoVerificador { get; set; }
            internal decimal FatorConversao { get; set; }
            /// <summary>
            /// Filled after mapping, from ImprimirReferenciaModeloCodigoFabricante: code with check
            /// digit, model, manufacturer code, or empty.
            /// </summary>
            internal string ReferenciaModeloCodigoFabricante { get; set; }
        }

        /// <summary>
        /// Kept as a plain enum rather than a filter, since it only drives ClausulaOrdenacao and
        /// the ordering parameter text.
        /// </summary>
        public EnumOrdenacaoRelatorioPedidosCompras OrdenacaoRelatorioPedidosCompras { get; set; }

        //Filtros
        public FiltroIgual<string> CodigoFilial { get; set; }
        /// <summary>
        /// Built with dbContext, like Tpos, because MontarListaFiltro later resolves the selected
        /// codes to names.
        /// </summary>
        public FiltroIn<int[]> Fornecedores { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public EnumTipoDeRelatorioPedidosCompras TipoDeRelatorioPedidosCompras { get; set; }
        public FiltroIgual<int?> NumeroPedido { get; set; }
        public FiltroIn<string[]> Tpos { get; set; }
        public FiltroIgual<string> SituacaoDoItem { get; set; }
        public FiltroIgual<string> ImprimirReferenciaModeloCodigoFabricante { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        //Parâmetros
        [Parametro]
        public string ParamCodigoFilial { get; set; }
        /// <summary>
        /// These [Parametro] strings are display texts derived from the filters in
        /// _InicializaParametros. They do not affect the query.
        /// </summary>
        [Parametro]
        public string ParamFornecedores { get; set; }
        [Parametro]
        public string ParamPeriodo { get; set; }
        [Parametro]
        public string ParamNumeroPedido { get; set; }
        [Parametro]
        public string ParamTpos { get; set; }
        [Parametro]
        public string ParamSituacaoDoItem { get; set; }
        [Parametro]
        public string ParamImprimirReferenciaModeloCodigoFabricante { get; set; }
        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }
        [Parametro]
        public string ParamOrdenacaoRelatorioPedidosCompras { get; set; }
        [Parametro]
        public string ParamListaTpos { get; set; }
        [Parametro]
        public string ParamListaFornecedores { get; set; }

        /// <summary>
        /// No validation is done, so loading always proceeds.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;

            return true;
        }

        protected override void _InicializaFiltros()
        {
            // Throws InvalidCastException if Filtros is any other type.
            FiltrosPedidosCompras filtros = (FiltrosPedidosCompras)Filtros;

            OrdenacaoRelatorioPedidosCompras = filtros.OrdenacaoRelatorioPedidosCompras;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            Fornecedores = new FiltroIn<int[]>(filtros.Fornecedores, dbContext);
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
            // This replaces the value given to the constructor, so the filter record decides the
            // report mode.
            TipoDeRelatorioPedidosCompras = filtros.TipoDeRelatorioPedidosCompras;
            NumeroPedido = new FiltroIgual<int?>(filtros.NumeroPedido);
            Tpos = new FiltroIn<string[]>(filtros.Tpos, dbContext);
            SituacaoDoItem = new FiltroIgual<string>(filtros.SituacaoDoItem);
            ImprimirReferenciaModeloCodigoFabricante = new FiltroIgual<string>(filtros.ImprimirReferenciaModeloCodigoFabricante);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        }

        protected override void _InicializaParametros()
        {
            // Shows the branch code, or "Nenhuma" when no branch is given.
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Nenhuma";
            ParamFornecedores = Fornecedores.FiltroPreenchido() ? "Sim" : "Não";

            // Four cases cover which period ends are set. A missing end is shown as the
            // placeholder "__/__/____", so with only DataInicial the text is that date followed by
            // "até __/__/____".
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodo = "__/__/____ até __/__/____";
            }

            ParamNumeroPedido = (!NumeroPedido.FiltroPreenchido()) ? "Não" : $"{NumeroPedido.Valor}";
            ParamTpos = Tpos.FiltroPreenchido() ? "Sim" : "Não";
            ParamSituacaoDoItem = SituacaoDoItem.FiltroPreenchido() ? SituacaoDoItem.Valor : "Não";
            ParamOrdenacaoRelatorioPedidosCompras = EnumHelper.GetEnumDescription(OrdenacaoRelatorioPedidosCompras);
            // Only the exact value "S" shows "Sim". An empty filter or any other value shows
            // "Não".
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // Reads Valor without a null check on the filter object, so it relies on
            // _InicializaFiltros having created it.
            ParamImprimirReferenciaModeloCodigoFabricante = ImprimirReferenciaModeloCodigoFabricante.Valor switch
            {
                "R" => "Referência",
                "M" => "Modelo",
                "C" => "Código do Fabricante",
                _ => "Não informado"
            };
            // Resolves the selected supplier codes and TPO hierarchy numbers into name lists for
            // display.
            ParamListaFornecedores = MontarListaFiltro.NomesFornecedores(dbContext, Fornecedores);
            ParamListaTpos = MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, Tpos);
        }
        
        /// <summary>
        /// Composes base query, WHERE and ORDER BY, runs the query, and maps the rows. It then
        /// collapses them for Sintetico and fills the reference column. Finally it attaches
        /// installment text before storing the list in Dados.
        /// </summary>
        public override ResultadoOperacao<PedidosComprasDataSet> _Carregar()
        {
            var clausulaWhere = ClausulaWhere();
            var clausulaOrdenacao = ClausulaOrdenacao();
            var sql = $"{ConsultaBase} {clausulaWhere} {clausulaOrdenacao}";

            // Each row is indexed by column alias, so the aliases in ConsultaBase must match the
            // keys used below.
            var rows = ExecutarSQL.DictAsObject(sql, dbContext);
            
    // Descricao uses the long description when ImprimirDescricaoLonga is "S" and the short DESCR
    // otherwise. Either is trimmed, and null becomes empty.
    var objetoFinal = rows
                .Select(row => new ObjetoFinalPedidosCompras
                {
                    Filial = ToStringSafe(row["FILIAL"]),
                    Pedido = ToInt(row["NUMPED"]),
                    DataPedido = ToNullableDate(row["DTPEDIDO"]),
                    CodigoFornecedor = ToInt(row["CODFOR"]),
                    ValorPedido = ToDecimal(row["VALPED"]),
                    ValorEntrada = ToDecimal(row["VALENTRAD"]),
                    Tpo = ToStringSafe(row["TPO"]),
                    DescricaoTpo = ToStringSafe(row["DESCRICAO_TPO"]),
                    DataPrevisaoRecebimento = ToNullableDate(row["DTPREVREC"]),
                    Descricao = ImprimirDescricaoLonga.Valor == "S" ? (row["DESCRICAOLONGA"]?.ToString().Trim() ?? string.Empty) : (row["DESCR"]?.ToString().Trim() ?? string.Empty),
                    Observacao = ToStringSafe(row["OBS"]),
                    SegundaObservacao = ToStringSafe(row["OBS2"]),
                    TerceiraObservacao = ToStringSafe(row["OBS3"]),
                    Modelo = ToStringSafe(row["MODELO"]),
                    CodigoProdutoNoFabricante = ToStringSafe(row["CODPROFABRICANTE"]),
                    NomeRepresentante = ToStringSafe(row["REPRESENTANTE"]),
                    CgcFornecedor = ToStringSafe(row["CGCFOR"]),
                    NomeFornecedor = ToStringSafe(row["NOMEFOR"]),
                    Localizacao = ToStringSafe(row["LOCALIZ"]),
                    Unidade = ToStringSafe(row["UNID"]),
                    Quantidade = ToDecimal(row["QUANT"]),
                    QuantidadeRecebida = ToDecimal(row["QUANTREC"]),
                    QuantidadeCancelada = ToDecimal(row["QUANTCAN"]),
                    QuantidadeAReceber = ToDecimal(row["ARECEBER"]),
                    ValorDesconto = ToDecimal(row["VALDESC"]),
                    Preco = ToDecimal(row["PRECO"]),
                    PrecoUnidadeFinal = ToDecimal(row["PRECOUNITFINAL"]),
                    ValorItem = ToDecimal(row["VALORITEM"]),
                    ValorEmAberto = ToDecimal(row["VALOREMABERTO"]),
                    ValorIpi = ToDecimal(row["VALORIPI"]),
                    CodigoProduto = ToStringSafe(row["CODPRO"]),
                    DigitoVerificador = ToStringSafe(row["DV"]),
                    CodigoInterno = ToStringSafe(row["CODINTERNO"]),
                    FatorConversao = ToDecimal(row["FACONV3"])
                })
        .ToList();

            // GroupBy keeps groups in order of first appearance, so the SQL ordering survives. The
            // kept row's item fields come from whichever item row came first for that order.
            if (TipoDeRelatorioPedidosCompras == EnumTipoDeRelatorioPedidosCompras.Sintetico)
            {
                objetoFinal = objetoFinal
                    .GroupBy(r => r.Pedido)
                    .Select(g => g.First())
                    .ToList();
            }

            // Uses a null-conditional so a missing filter or value selects the empty case below.
            string codigoReferenciaModeloCodigoFabricante = ImprimirReferenciaModeloCodigoFabricante?.Valor ?? string.Empty;
            foreach (var objetoFinalPedidosCompras in objetoFinal)
            {
                // For "R", code 1234 with check digit 5 gives "1234-5", and a blank check digit
                // gives just "1234".
                objetoFinalPedidosCompras.ReferenciaModeloCodigoFabricante = codigoReferenciaModeloCodigoFabricante switch
                {
                    "R" => !string.IsNullOrWhiteSpace(objetoFinalPedidosCompras.DigitoVerificador) ? objetoFinalPedidosCompras.CodigoProduto + "-" + objetoFinalPedidosCompras.DigitoVerificador : objetoFinalPedidosCompras.CodigoProduto,
                    "M" => objetoFinalPedidosCompras.Modelo,
                    "C" => objetoFinalPedidosCompras.CodigoProdutoNoFabricante,
                    _ => string.Empty
                };
            }

            // The installment query only runs when there is at least one order, since an empty IN
            // () list is not valid SQL.
            var pedidos = objetoFinal.Select(r => r.Pedido).Distinct().ToList();
            if (pedidos.Any())
            {
                // Order numbers are ints, so they are joined into the IN list directly with no
                // quoting.
                var parcelasDeCadaPedido = $"SELECT NUMPED, NUMPARC, DTPREV, VALPREV FROM PREVFORCAD WHERE NUMPED IN ({string.Join(",", pedidos)})";

                var parcelasRows = ExecutarSQL.DictAsObject(parcelasDeCadaPedido, dbContext);
                
                // Groups installment rows by order number into a dictionary, so each report row
                // needs only a single lookup.
                var parcelasPorPedido = parcelasRows
                    .GroupBy(row => ToInt(row["NUMPED"]))
                    .ToDictionary(g => g.Key, g => g
                        .Select(p => new
                        {
                            NumeroParcela = ToInt(p["NUMPARC"]),
                            DataPrevisto = ToNullableDate(p["DTPREV"]),
                            ValorPrevisto = ToDecimal(p["VALPREV"])
                        })
                        .ToList());

                foreach (var objetoFinalPedidosCompras in objetoFinal)
                {
                    // Orders without installments are skipped and keep DescricaoParcelas null.
                    if (!parcelasPorPedido.TryGetValue(objetoFinalPedidosCompras.Pedido, out var parcelasDoPedido))
                        continue;

                    // Installments are sorted by number. Installment 1 with value 1500.5 renders
                    // as "Parcela 01 - <date> - R$ " followed by 1500.5 with two decimals in the
                    // current culture's format. A null date leaves that segment empty.
                    var parcelasFormatadas = parcelasDoPedido
                        .OrderBy(p => p.NumeroParcela)
                        .Select(p => $"Parcela {p.NumeroParcela:D2} - {p.DataPrevisto:dd/MM/yyyy} - R$ {p.ValorPrevisto:N2}")
                        .ToList();

                    objetoFinalPedidosCompras.DescricaoParcelas = string.Join(" | ", parcelasFormatadas);
                }
            }

            // Rows in Dados keep the SQL ordering. Sintetico reduction and the installment step do
            // not reorder them.
            Dados = objetoFinal;
            
            return ResultadoOperacao<PedidosComprasDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Null and DBNull become 0. Other values go through Convert, which throws if they cannot
        /// be converted.
        /// </summary>
        private static decimal ToDecimal(object valor) =>
            valor is null || valor == DBNull.Value
                ? 0m
                : Convert.ToDecimal(valor);

        private static int ToInt(object valor) =>
            valor is null || valor == DBNull.Value
                ? 0
                : Convert.ToInt32(valor);

        /// <summary>
        /// Parses the value's string form with the current culture. Null, DBNull or unparseable
        /// text gives null rather than an exception.
        /// </summary>
        private static DateTime? ToNullableDate(object valor) =>
            DateTime.TryParse(valor?.ToString(), out var data) ? data : null;

        /// <summary>
        /// DBNull turns into an empty string through ToString, and null into string.Empty.
        /// </summary>
        private static string ToStringSafe(object valor) =>
            valor?.ToString().Trim() ?? string.Empty;

        /// <summary>
        /// Starts from the branch condition and appends one AND per filled filter. In Analitico
        /// mode it also adds the item join conditions and the item situation condition.
        /// </summary>
        private string ClausulaWhere()
        {
            var clausulaWhere = string.Empty;
            // Single quotes are doubled because the branch code is spliced into the SQL as a
            // literal.
            var codigoFilial = CodigoFilial.Valor?.Replace("'", "''");
            // "1 = 1" keeps the WHERE valid when no branch is given, so later conditions can
            // always start with AND.
            var filtroFilial = CodigoFilial.FiltroPreenchido() ? "PD.FILIAL = '" + codigoFilial + "'" : "1 = 1";

            // These equalities only apply to the item-level report. They turn the LEFT JOINs to
            // items and products into matching-only rows.
            if (TipoDeRelatorioPedidosCompras == EnumTipoDeRelatorioPedidosCompras.Analitico)
            {
                clausulaWhere = @"WHERE " + filtroFilial + @"
                           AND IT.NUMPED = PD.NUMPED
                           AND PR.CODPRO = IT.CODPRO ";
            }
            else
            {
                clausulaWhere = "WHERE " + filtroFilial;
            }

            if (Fornecedores.FiltroPreenchido())
            {
                clausulaWhere += " AND " + Fornecedores.ToSqlWhere("PD.CODFOR") + " ";
            }

            if (DataInicial.FiltroPreenchido())
            {
                clausulaWhere += " AND " + DataInicial.ToSqlWhere("PD.DTPEDIDO") + " ";
            }

            // Uses a null-conditional check, unlike the other filters, so a null DataFinal is
            // skipped.
            if (DataFinal?.FiltroPreenchido() == true)
            {
                clausulaWhere += " AND " + DataFinal.ToSqlWhere("PD.DTPEDIDO") + " ";
            }

            if (Tpos.FiltroPreenchido())
            {
                clausulaWhere += " AND " + Tpos.ToSqlWhere("PD.TPO") + " ";
            }

            if (NumeroPedido.FiltroPreenchido())
            {
                // The value is an int, so it is interpolated without quotes.
                clausulaWhere += $" AND PD.NUMPED = {NumeroPedido.Valor}";
            }

            // Item situation is only applied in Analitico mode. In Sintetico mode SituacaoDoItem
            // is ignored.
            if (TipoDeRelatorioPedidosCompras == EnumTipoDeRelatorioPedidosCompras.Analitico)
            {
                if (SituacaoDoItem.FiltroPreenchido() && SituacaoDoItem.Valor == "EM ABERTO")
                {
                    // Open items are those with a positive remaining quantity, the same expression
                    // as ARECEBER.
                    clausulaWhere += " AND (IT.QUANT - IT.QUANTREC - IT.QUANTCAN > 0) ";
                }

                if (SituacaoDoItem.FiltroPreenchido() && SituacaoDoItem.Valor == "ENTREGUES")
                {
                    // An item counts as delivered when nothing remains, even if part of it was
                    // cancelled.
                    clausulaWhere += " AND (IT.QUANT - IT.QUANTREC - IT.QUANTCAN) = 0 ";
                }

                if (SituacaoDoItem.FiltroPreenchido() && SituacaoDoItem.Valor == "CANCELADOS")
                {
                    // Matches any item with some cancelled quantity, which may also be open or
                    // fully settled.
                    clausulaWhere += " AND IT.QUANTCAN > 0 ";
                }
            }
            
            return clausulaWhere;
        }

        /// <summary>
        /// Every ordering ends with PD.NUMPED. An unknown value gives no ORDER BY, leaving row
        /// order to the database.
        /// </summary>
        private string ClausulaOrdenacao()
        {
            string retorno = OrdenacaoRelatorioPedidosCompras switch
            {
                EnumOrdenacaoRelatorioPedidosCompras.PorNumero => " ORDER BY PD.NUMPED ",
                EnumOrdenacaoRelatorioPedidosCompras.PorFornecedor => " ORDER BY PD.CODFOR, PD.NUMPED ",
                EnumOrdenacaoRelatorioPedidosCompras.PorRepresentante => " ORDER BY PD.CODREP, PD.NUMPED ",
                _ => string.Empty
            };

            return retorno;
        }
    }
}
