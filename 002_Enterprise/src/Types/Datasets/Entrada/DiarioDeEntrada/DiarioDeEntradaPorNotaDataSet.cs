/*
 * Builds the R0037 report dataset, one row per incoming invoice item, from the filters in a
 * FiltrosRelatorioR0037 input. _ExecutarValidacoes runs the validation pipeline on those filters
 * and turns a failure into an E000A error. _InicializaFiltros wraps each raw value in a
 * FiltroIgual, FiltroMaiorOuIgual, FiltroMenorOuIgual or FiltroIn object. _InicializaParametros
 * derives the Param header strings from those objects, and _Carregar builds SQL from the same
 * objects, runs it and maps each row into ObjetoFinalDiarioDeEntradaPorNota. Both later steps
 * dereference the filter properties, so they need _InicializaFiltros to have run first.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System.Linq;


namespace Enterprise.Datasets.Entrada.DiarioDeEntrada
{
    [Relatorio("R0037")]
    public class DiarioDeEntradaPorNotaDataSet : Dataset<DiarioDeEntradaPorNotaDataSet>
    {
        public DiarioDeEntradaPorNotaDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0037 filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "24";
        }

        /// <summary>
        /// Filter wrappers are null until _InicializaFiltros assigns them, and both
        /// _InicializaParametros and MontarWhere dereference them.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroIgual<string> CodigoFilialOrigem { get; set; }
        public FiltroIgual<string> NotaFiscal { get; set; }
        public FiltroIgual<string> Serie { get; set; }
        /// <summary>
        /// These two are print options rather than row filters: MontarWhere adds no condition for
        /// them, and only the value "S" turns either one on.
        /// </summary>
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        public FiltroIgual<string> ImprimirSubstituicaoTributaria { get; set; }
        /// <summary>
        /// Inclusive bounds on NFEC.dtcheg; either may be absent, which leaves that side of the
        /// period open.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime> DataFinal { get; set; }
        public FiltroIn<string[]> ListaTpos { get; set; }
        /// <summary>
        /// ListaClientes and ListaFornecedores both match NFEC.codfor; when both are set,
        /// MontarWhere joins them with OR.
        /// </summary>
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<int[]> ListaFornecedores { get; set; }
        /// <summary>
        /// Display text derived in _InicializaParametros; an unset filter shows "Não" instead of a
        /// value.
        /// </summary>
        [Parametro] public string ParamCodigoFilial { get; set; }
        [Parametro] public string ParamCodigoFilialOrigem { get; set; }
        [Parametro] public string ParamNotaFiscal { get; set; }
        [Parametro] public string ParamSerie { get; set; }
        [Parametro] public string ParamImprimirDescricaoLonga { get; set; }
        [Parametro] public string ParamImprimirSubstituicaoTributaria { get; set; }
        [Parametro] public string ParamPeriodo { get; set; }
        [Parametro] public string ParamListaTpos { get; set; }
        [Parametro] public string ParamListaTposSelecionados { get; set; }
        [Parametro] public string ParamListaFornecedores { get; set; }
        [Parametro] public string ParamListaFornecedoresSelecionados { get; set; }
        [Parametro] public string ParamListaClientes { get; set; }
        [Parametro] public string ParamListaClientesSelecionados { get; set; }

        /// <summary>
        /// Returns the pipeline's verdict and sets erroSistema only when the data is invalid,
        /// substituting the pipeline message for %mensagem in the E000A text; on success
        /// erroSistema stays null.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            // The as-cast yields null if Filtros holds any other type; the ! only silences the
            // compiler warning and performs no check.
            var filtros = (Filtros as FiltrosRelatorioR0037)!;
            var resultadoValidacao = new PipelineValidacoes<FiltrosRelatorioR0037>(filtros).Executar();

            // Assigned before the check so the out parameter has a value on every path, as C#
            // requires.
            erroSistema = null;
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacao.Mensagem } })
                };
            }
            return resultadoValidacao.DadosValidos;
        }


        /// <summary>
        /// Each raw input is wrapped exactly once; only the three list filters also receive
        /// dbContext.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (Filtros as FiltrosRelatorioR0037)!;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            CodigoFilialOrigem = new FiltroIgual<string>(filtros.CodigoFilialOrigem);
            NotaFiscal = new FiltroIgual<string>(filtros.NotaFiscal);
            Serie = new FiltroIgual<string>(filtros.Serie);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
            ImprimirSubstituicaoTributaria = new FiltroIgual<string>(filtros.ImprimirSubstituicaoTributaria);
            DataInicial = new FiltroMaiorOuIgual<DateTime>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime>(filtros.DataFinal);
            ListaTpos = new FiltroIn<string[]>(filtros.ListaTpos, dbContext);
            ListaClientes = new FiltroIn<int[]>(filtros.ListaClientes, dbContext);
            ListaFornecedores = new FiltroIn<int[]>(filtros.ListaFornecedores, dbContext);
        }

        /// <summary>
        /// Text filters show their own value or "Não", while the two print options show "Sim" only
        /// for "S". For example, a CodigoFilial of "01" gives "01", and an unfilled one gives
        /// "Não".
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor! : "Não";
            ParamCodigoFilialOrigem = CodigoFilialOrigem.FiltroPreenchido() ? CodigoFilialOrigem.Valor! : "Não";
            ParamNotaFiscal = NotaFiscal.FiltroPreenchido() ? NotaFiscal.Valor! : "Não";
            ParamSerie = Serie.FiltroPreenchido() ? Serie.Valor! : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            ParamImprimirSubstituicaoTributaria = ImprimirSubstituicaoTributaria.FiltroPreenchido() && ImprimirSubstituicaoTributaria.Valor == "S" ? "Sim" : "Não";

            // Each present bound is printed as dd/MM/yyyy and each missing one as __/__/____, so
            // with only DataInicial set the text reads "<start> até __/__/____".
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
            // A list counts as selected only when it is filled and non-empty; an empty array shows
            // "Não", just like an absent one.
            ParamListaTpos = ListaTpos.FiltroPreenchido() && ListaTpos.Valor!.Any() ? "Sim" : "Não";
            ParamListaClientes = ListaClientes.FiltroPreenchido() && ListaClientes.Valor!.Any() ? "Sim" : "Não";
            ParamListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor!.Any() ? "Sim" : "Não";

            // Names are built only when the derived flag is "Sim", so the same
            // filled-and-non-empty rule controls both the flag and the name list.
            ParamListaTposSelecionados = (ParamListaTpos == "Não") ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero<string[]>(dbContext, ListaTpos);
            ParamListaClientesSelecionados = (ParamListaClientes == "Não") ? "Não" : MontarListaFiltro.NomesClientes<int[]>(dbContext, ListaClientes);
            ParamListaFornecedoresSelecionados = (ParamListaFornecedores == "Não") ? "Não" : MontarListaFiltro.NomesFornecedores<int[]>(dbContext, ListaFornecedores);
        }

        /// <summary>
        /// One report line: an invoice item, with the header values (frete, totals, ICMS, despesas)
        /// repeated on every item of the same NFEC row.
        /// </summary>
        public sealed class ObjetoFinalDiarioDeEntradaPorNota
        {
            public string? NumOrd { get; set; }
            public DateTime? DataChegada { get; set; }
            public string? NotaFiscal { get; set; }
            public string? Serie { get; set; }
            public string? Filial { get; set; }
            public string? TPO { get; set; }
            /// <summary>
            /// 0 when the CASE returns 0 or the column is missing or null.
            /// </summary>
            public int NumeroPedido { get; set; }
            public string? Fornecedor { get; set; }
            public string? Cliente { get; set; }
            public string? RazaoSocial { get; set; }
            public string? CodigoProduto { get; set; }
            public string? Referencia { get; set; }
            public string? Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public string? Unidade { get; set; }
            public decimal PrecoUnitario { get; set; }
            public decimal ValorIPI { get; set; }
            public decimal PrecoTotal { get; set; }
            public decimal Frete { get; set; }
            public decimal TotalNotaFiscal { get; set; }
            public decimal ICMS { get; set; }
            public decimal Desconto { get; set; }
            public decimal IPIFrete { get; set; }
            public decimal ICMSSemDespesas { get; set; }
            public decimal DespesasInclusas { get; set; }
            public decimal DespesasNaoInclusas { get; set; }
            /// <summary>
            /// Stays 0 when the option is off, because the column is then left out of the SELECT
            /// and GetDecimalValue returns 0 for a missing key.
            /// </summary>
            public decimal ValorSubstituicaoTributaria { get; set; }
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the query or the conversions leave this method;
        /// otherwise it stores the list in Dados and reports success, even when no rows match.
        /// </summary>
        public override ResultadoOperacao<DiarioDeEntradaPorNotaDataSet> _Carregar()
        {
            var sql = ObterConsultaSql();

            // Keys here must match the aliases in ObterConsultaSql; a mismatch raises no error,
            // because the helpers silently return "", 0 or null.
            var dados = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new ObjetoFinalDiarioDeEntradaPorNota
                {
                    NumOrd = GetStringValue(row, "NUM_ORD"),
                    DataChegada = GetDateTimeValue(row, "DATA_CHEGADA"),
                    NotaFiscal = GetStringValue(row, "NOTA_FISCAL"),
                    Serie = GetStringValue(row, "SERIE"),
                    Filial = GetStringValue(row, "FILIAL"),
                    TPO = GetStringValue(row, "TPO"),
                    NumeroPedido = GetIntValue(row, "NUMPEDIDO"),
                    Fornecedor = GetStringValue(row, "FORNECEDOR"),
                    Cliente = GetStringValue(row, "CLIENTE"),
                    RazaoSocial = GetStringValue(row, "RAZAOSOCIAL"),
                    CodigoProduto = GetStringValue(row, "CODIGO"),
                    Referencia = GetStringValue(row, "REFERENCIA"),
                    Descricao = GetStringValue(row, "DESCRICAO"),
                    Quantidade = GetDecimalValue(row, "QUANTIDADE"),
                    Unidade = GetStringValue(row, "UNIDADE"),
                    PrecoUnitario = GetDecimalValue(row, "PRECO_UNITARIO"),
                    ValorIPI = GetDecimalValue(row, "IPI"),
                    PrecoTotal = GetDecimalValue(row, "PRECO_TOTAL"),
                    Frete = GetDecimalValue(row, "FRETE"),
                    TotalNotaFiscal = GetDecimalValue(row, "TOTAL_NF"),
                    ICMS = GetDecimalValue(row, "ICMS"),
                    Desconto = GetDecimalValue(row, "DESCONTO"),
                    IPIFrete = GetDecimalValue(row, "IPI_FRETE"),
                    ICMSSemDespesas = GetDecimalValue(row, "ICMS_SEM_DESPESAS"),
                    DespesasInclusas = GetDecimalValue(row, "DESPESAS_INCLUSAS"),
                    DespesasNaoInclusas = GetDecimalValue(row, "DESPESAS_NAO_INCLUSAS"),
                    ValorSubstituicaoTributaria = GetDecimalValue(row, "VALOR_SUBS_TRIBUTARIA")
                })
                .ToList();

            Dados = dados;
            return ResultadoOperacao<DiarioDeEntradaPorNotaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Fragments chosen by the print options are spliced into the column list, so each
        /// non-empty fragment ends with a comma. MontarWhere supplies the WHERE clause.
        /// </summary>
        private string ObterConsultaSql()
        {
            string campoDescricao;
            string selectSubsTributaria = "";
            string selectNomeFornecedor = "(select top 1 f.NOME from ForneceCad f where f.oid = NFEC.codfor) as FORNECEDOR,";
            // Fornecedor and cliente names are both looked up through NFEC.codfor, in ForneceCad
            // and clientecad respectively; top 1 limits each subquery to a single value.
            string selectNomeCliente = "(select top 1 cl.nome from clientecad cl where cl.oid = NFEC.codfor) as CLIENTE,";
            string selectRazaoSocial = "(select top 1 cpl.razsoc from complnffat cpl where cpl.numord = NFEC.numord) as RAZAOSOCIAL,";
            // ICMS is the sum of the five valicm columns of the header.
            string selectTotalDespesas = @"(NFEC.valicm + NFEC.valicm2 + NFEC.valicm3 + NFEC.valicm4 + NFEC.valicm5) as ICMS,";

            // Rows whose numped is null or 7 get 0; every other value passes through STR as text,
            // and GetIntValue converts that text back to an int.
            string caseNumeroPedido = @"
                CASE
                    WHEN NFEC.numped = 7 OR NFEC.numped IS NULL THEN 0
                    ELSE STR(NFEC.numped)
                END AS NUMPEDIDO,";

            // CPL comes from a LEFT JOIN, so a product without a ComplementoProduto row gives a
            // null long description, which GetStringValue turns into "".
            if (ImprimirDescricaoLonga.Valor == "S")
            {
                campoDescricao = "CPL.DescricaoLonga AS DESCRICAO,";
            }
            else
            {
                campoDescricao = "PC.Descr AS DESCRICAO,";
            }

            // When enabled, the value is valsubstri if positive, otherwise VALTRIBANTECIPADA if
            // positive, otherwise 0.00. When disabled the fragment stays empty and the column is
            // omitted.
            if (ImprimirSubstituicaoTributaria.Valor == "S")
            {
                selectSubsTributaria = @"
               CASE
					WHEN INFC.valsubstri > 0 THEN INFC.valsubstri
					WHEN INFCOMP.VALTRIBANTECIPADA > 0 THEN INFCOMP.VALTRIBANTECIPADA
					ELSE 0.00
				END AS VALOR_SUBS_TRIBUTARIA,";
            }

            // Inner joins drop items that lack a product, header or FilialCad row, while the LEFT
            // JOINs keep items that have no complement, TPO or ITNFENTCOMPLEMENTO row. Rows come
            // out ordered by arrival date first.
            var query = $@"
            SELECT 
                NFEC.numord as NUM_ORD,
                NFEC.dtcheg as DATA_CHEGADA, 
	            INFC.numnota as NOTA_FISCAL,
	            INFC.serie as SERIE,
	            FILI.FILIAL as FILIAL,
                TPO.NOME as TPO,
	            {caseNumeroPedido}
	            {selectNomeFornecedor}
                {selectNomeCliente}
                {selectRazaoSocial}
	            PC.codpro as CODIGO,
	            PC.Codinterno as REFERENCIA,
                {campoDescricao}
	            INFC.quant as QUANTIDADE,
	            INFC.unidade as UNIDADE,
	            INFC.preco as PRECO_UNITARIO,
	            INFC.valoripi as IPI,
	            INFC.precototal as PRECO_TOTAL,
	            NFEC.valfrete as FRETE,
	            NFEC.valcontab as TOTAL_NF,
                {selectSubsTributaria}
	            {selectTotalDespesas}
	            NFEC.desconto as DESCONTO,
	            NFEC.ipifrete as IPI_FRETE,
	            NFEC.icmsdespni as ICMS_SEM_DESPESAS,
	            NFEC.despincl as DESPESAS_INCLUSAS,
	            NFEC.despnincl as DESPESAS_NAO_INCLUSAS
            	FROM 	ProdutoCad 	PC
	            JOIN ItNFEntCad INFC ON INFC.CODPRO = PC.CODPRO
	            JOIN NFEntraCad NFEC ON INFC.NUMORD = NFEC.NUMORD
	            LEFT JOIN ComplementoProduto CPL ON CPL.CODPRO = PC.CODPRO
	            LEFT JOIN TPO_R TPO ON NFEC.TPO = TPO.HIERARQUIANUMERO
				LEFT JOIN ITNFENTCOMPLEMENTO INFCOMP ON INFCOMP.numord = INFC.numord and INFCOMP.ITEM = INFC.item
	            JOIN FilialCad FILI on INFC.FILIAL = FILI.FILIAL
                {MontarWhere()}
            ORDER BY NFEC.dtcheg, INFC.numnota, NFEC.numord, INFC.serie, NFEC.codfor, PC.codpro;
        ";

            return query;
        }

        /// <summary>
        /// The list always starts with the two fixed conditions, so the join after "WHERE 1=1 AND"
        /// is never empty. With no optional filter the result is "WHERE 1=1 AND NFEC.Atualiz = 1
        /// AND NFEC.Est in ('1','3')".
        /// </summary>
        private string MontarWhere()
        {
            var condicoes = new List<string>
            {
                "NFEC.Atualiz = 1",
                "NFEC.Est in ('1','3')"
            };

            // Each optional filter adds its condition only when FiltroDefinido reports it set, and
            // ToSqlWhere renders the comparison against the named column.
            if (FiltroDefinido(CodigoFilial))
            {
                condicoes.Add(CodigoFilial.ToSqlWhere("INFC.filial"));
            }

            if (FiltroDefinido(CodigoFilialOrigem))
            {
                condicoes.Add(CodigoFilialOrigem.ToSqlWhere("NFEC.filtransf"));
            }

            if (FiltroDefinido(NotaFiscal))
            {
                condicoes.Add(NotaFiscal.ToSqlWhere("NFEC.numnota"));
            }

            if (FiltroDefinido(Serie))
            {
                condicoes.Add(Serie.ToSqlWhere("NFEC.serie"));
            }

            // Dates are written as yyyy-MM-dd literals, and both bounds are inclusive.
            if (FiltroDefinido(DataInicial))
            {
                condicoes.Add($"NFEC.dtcheg >= '{DataInicial.Valor:yyyy-MM-dd}'");
            }

            if (FiltroDefinido(DataFinal))
            {
                condicoes.Add($"NFEC.dtcheg <= '{DataFinal.Valor:yyyy-MM-dd}'");
            }

            if (FiltroDefinido(ListaTpos))
            {
                condicoes.Add(ListaTpos.ToSqlWhere("NFEC.tpo"));
            }

            // With both lists set, for example clientes {10} and fornecedores {20}, a codfor of 10
            // or 20 passes; the parentheses keep the OR from binding to the surrounding ANDs.
            if (FiltroDefinido(ListaClientes) && FiltroDefinido(ListaFornecedores))
            {
                condicoes.Add($"({ListaClientes.ToSqlWhere("NFEC.codfor")} OR {ListaFornecedores.ToSqlWhere("NFEC.codfor")})");
            }
            else if (FiltroDefinido(ListaClientes))
            {
                condicoes.Add(ListaClientes.ToSqlWhere("NFEC.codfor"));
            }
            else if (FiltroDefinido(ListaFornecedores))
            {
                condicoes.Add(ListaFornecedores.ToSqlWhere("NFEC.codfor"));
            }

            return "WHERE 1=1 AND " + string.Join(" AND ", condicoes);
        }

        #region Helpers
        /// <summary>
        /// A missing key and a null value are treated alike: the helpers return "", 0 or null.
        /// Strings are also trimmed.
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString()!.Trim();
        }

        /// <summary>
        /// Convert.ToDecimal accepts numeric values and numeric strings; any other value throws.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// Also receives NUMPEDIDO as STR text, and Convert.ToInt32 parses that string.
        /// </summary>
        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Returns null instead of a default date, so an absent arrival date stays distinguishable
        /// from a real one.
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }

        #endregion
    }
}
