/*
 * Builds the rows for report R002A: promotional offers with their products, prices and validity
 * dates, plus each promotion's payment plans, branches and lots, all read through SQL text run by
 * ExecutarSQL.DictAsObject. Raw filter inputs are first wrapped into filter objects, which then
 * drive both the Sim/Não header parameters and the WHERE clauses of the main query. _Carregar runs
 * the main query, collects the distinct promotion Oids, runs three follow-up queries keyed by
 * those Oids, and joins their grouped text back onto each main row through dictionaries. Three
 * branch-level settings read via ObterParametros decide whether commission, wholesale and
 * sales-area columns are real or constant.
 */
using System.Text;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Parametro;

namespace Enterprise.Datasets.Venda.ListaDeOferta
{
    /// <summary>
    /// Registers the dataset under report code R002A, the same code as the FiltrosRelatorioR002A
    /// type the constructor takes.
    /// </summary>
    [Lib.Relatorio("R002A")]
    public class ListaDeOfertaDataset : Dataset<ListaDeOfertaDataset>
    {
        /// <summary>
        /// Hands the context, filters and immutable parameters to the base class; the menu access
        /// code is fixed here rather than passed in.
        /// </summary>
        public ListaDeOfertaDataset(EnterpriseDBContext dbContext, FiltrosRelatorioR002A filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            
            CodigoMenuAcesso = "17";
        }
        /// <summary>
        /// Filter objects built in _InicializaFiltros from the raw FiltrosRelatorioR002A values;
        /// they stay null until that method runs, and both _InicializaParametros and
        /// ObterConsultaPrincipal dereference them.
        /// </summary>
        public FiltroIn<int[]> ListaOfertas { get; set; }
        public FiltroIn<int[]> ListaFornecedores { get; set; }
        public FiltroIn<string[]> Classes { get; set; }
        public FiltroMaiorOuIgual<DateTime> DataEntreValidadeInicialFinal { get; set; }
        public FiltroIgual<string> PrecoOfertaMaiorQueZero { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        /// <summary>
        /// Parametro-marked strings carry display text for the report header, mostly Sim or Não;
        /// the ones assigned at all are set in _InicializaParametros.
        /// </summary>
        [Parametro] public string ParamSelecionouListaOfertas { get; set; }
        [Parametro] public string ParamSelecionouListaFornecedores { get; set; }
        [Parametro] public string ParamSelecionouClasses { get; set; }
        [Parametro] public string ParamListaOfertas { get; set; }
        [Parametro] public string ParamListaFornecedores { get; set; }
        [Parametro] public string ParamListaClasses { get; set; }
        [Parametro] public string ParamPrecoOfertaMaiorQueZero { get; set; }
        [Parametro] public string ParamDataEntreValidadeInicialFinal { get; set; }
        [Parametro] public string ParamTrabalhaComComissaoParaGrupoProdOferta { get; set; }
        [Parametro] public string ParamEstrClasseProduto { get; set; }
        [Parametro] public string ParamImprimirDescricaoLonga { get; set; }
        /// <summary>
        /// Also read by UsaAtacado, so this one text value switches the wholesale columns in both
        /// the SQL and the mapped rows.
        /// </summary>
        [Parametro] public string ParamTrabalhaComAtacado { get; set; }
        /// <summary>
        /// No report-specific checks: it always succeeds and returns no error.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // The cast throws InvalidCastException if the base holds any other filter type.
            var filtros = ((FiltrosRelatorioR002A)Filtros);
            ListaOfertas = new FiltroIn<int[]>(filtros.ListaOfertas, dbContext);
            ListaFornecedores = new FiltroIn<int[]>(filtros.ListaFornecedores, dbContext);
            Classes = new FiltroIn<string[]>(filtros.Classes, dbContext);
            // A single date, not a range; ObterConsultaPrincipal widens it to cover the whole day.
            DataEntreValidadeInicialFinal = new FiltroMaiorOuIgual<DateTime>(filtros.DataEntreValidadeInicialFinal);
            PrecoOfertaMaiorQueZero = new FiltroIgual<string>(filtros.PrecoOfertaMaiorQueZero);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
        }
        protected override void _InicializaParametros()
        {
            // A list filter counts as selected only when it is filled and non-empty, so an empty
            // array still reports Não.
            ParamSelecionouListaOfertas = ListaOfertas.FiltroPreenchido() && ListaOfertas.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouClasses = Classes.FiltroPreenchido() && Classes.Valor.Any() ? "Sim" : "Não";
            if (FiltroDefinido(DataEntreValidadeInicialFinal))
            {
                // Formatted as day/month/year; an unset filter shows the blank placeholder
                // instead.
                ParamDataEntreValidadeInicialFinal = DataEntreValidadeInicialFinal.Valor.ToString("dd/MM/yyyy");
            }
            else
            {
                ParamDataEntreValidadeInicialFinal = "__/__/____";
            }
            // Names are looked up only when a selection exists; otherwise the text is just Não and
            // no name query runs.
            ParamListaOfertas = ParamSelecionouListaOfertas == "Não" ? "Não" : MontarListaFiltro.NomesOfertas(dbContext, ListaOfertas);
            ParamListaFornecedores = ParamSelecionouListaFornecedores == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, ListaFornecedores);
            ParamListaClasses = ParamSelecionouClasses == "Não" ? "Não" : MontarListaFiltro.NomesClassesProdutos(dbContext, Classes);
            // Only the exact value S turns these flags on; any other or unset value reads as Não.
            ParamPrecoOfertaMaiorQueZero = PrecoOfertaMaiorQueZero.FiltroPreenchido() && "S" == PrecoOfertaMaiorQueZero.Valor ? "Sim" : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && "S" == ImprimirDescricaoLonga.Valor ? "Sim" : "Não";

            // The branch setting is fetched for the current filial; UsaAtacado later compares this
            // text with Sim, so until it is assigned the wholesale columns are left out of the
            // query and the rows.
            ParamTrabalhaComAtacado = _MontarParametroSimNao(_ParamTrabalhaComAtacado(dbContext, ParametrosImutaveis.OidFilial));
        }

        public override ResultadoOperacao<ListaDeOfertaDataset> _Carregar()
        {
            // The main query and isComAtacado both read ParamTrabalhaComAtacado, so the selected
            // columns and the mapping below agree on whether wholesale data exists.
            var consultaPrincipal = ObterConsultaPrincipal();
            var isComAtacado = UsaAtacado();

            // The lookup tables start empty so every later TryGetValue falls back to a default
            // when a follow-up query is skipped or returns nothing.
            var formasPagamentoPorPromocao = new Dictionary<int, string>();
            var filiaisPorPromocao = new Dictionary<int, string>();
            // Lots are keyed by promotion and product together, since one promotion lists many
            // products, each with its own lots.
            var lotesPorProdutoPromocao = new Dictionary<(int OidPromocao, string CodPro), string>();

            var resultado = ExecutarSQL.DictAsObject(consultaPrincipal, dbContext);
            // No offers yields an empty list and still reports success, so the follow-up queries
            // are never built with an empty IN list.
            if (resultado == null || !resultado.Any())
            {
                Dados = new List<ObjetoFinalGrupoDeOfertas>();
                return ResultadoOperacao<ListaDeOfertaDataset>.Sucesso(this);
            }
            
            // Distinct because the main query returns one row per product, repeating each
            // promotion Oid.
            var listaOidsPromocao = resultado.Select(row => GetIntValue(row, "Oid")).Distinct().ToList();

            if (listaOidsPromocao.Any())
            {
                var consultaFormasPagamento = ObterConsultaCondicoesPagamento(listaOidsPromocao);
                var resultado2 = ExecutarSQL.DictAsObject(consultaFormasPagamento, dbContext);
                // Plan names for one promotion arrive sorted by name and are joined with commas;
                // for example plans A and B on promotion 5 give the entry 5 → "A, B".
                formasPagamentoPorPromocao = resultado2.GroupBy(row => GetIntValue(row, "OidPromocao"))
                    .ToDictionary(
                        g => g.Key,
                        g => string.Join(", ", g.Select(row => GetStringValue(row, "NomePlanoPagamento")))
                    );
                
                var consultaFiliais = ObterConsultaFiliais(listaOidsPromocao);
                var resultado3 = ExecutarSQL.DictAsObject(consultaFiliais, dbContext);
                // Branches come from the authorization table; a promotion with no authorized
                // branch gets no entry here and is shown as Nenhuma in the mapping below.
                filiaisPorPromocao = resultado3
                    .GroupBy(row => GetIntValue(row, "OidPromocao"))
                    .ToDictionary(
                        g => g.Key,
                        g =>
                        {
                            var filiais = g.Select(row => GetStringValue(row, "Filial")).ToList();
                            return filiais.Any() ? string.Join(", ", filiais) : "Nenhuma";
                        }
                    );
                
                // The lot query only returns rows for lot-controlled products at an authorized
                // branch, so its result may be empty and is checked before grouping.
                var consultaLotes = ObterConsultaLotes(listaOidsPromocao);
                var resultadoLotes = ExecutarSQL.DictAsObject(consultaLotes, dbContext);
                if (resultadoLotes != null && resultadoLotes.Any())
                {
                    lotesPorProdutoPromocao = resultadoLotes
                        .GroupBy(row => (OidPromocao: GetIntValue(row, "OidPromocao"), CodPro: GetStringValue(row, "CodPro")))
                        .ToDictionary(
                            g => g.Key,
                            g =>
                            {
                                var lotes = g.Select(row => GetStringValue(row, "Lote")).Distinct().Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
                                return lotes.Any() ? string.Join(", ", lotes) : "Todos";
                            }
                        );
                }
            }

            // Each main row becomes one report line, kept in the order set by the main query's
            // ORDER BY.
            var dadosConvertidos = resultado.Select(row =>
            {
                var oidPromocao = GetIntValue(row, "Oid");
                var codPro = GetStringValue(row, "CodPro");
                
                // A missing entry and a blank one both become Nenhuma.
                var condicoesPagamento = formasPagamentoPorPromocao.TryGetValue(oidPromocao, out var value) 
                    ? (string.IsNullOrWhiteSpace(value) ? "Nenhuma" : value)
                    : "Nenhuma";
                
                var lote = lotesPorProdutoPromocao.TryGetValue((oidPromocao, codPro), out var loteValue) ? loteValue : "";
                   
                // The description column is chosen by the long-description flag; wholesale values
                // are set to null when wholesale is off, because those columns were not selected
                // and GetDecimalValue would return 0 for them.
                return new ObjetoFinalGrupoDeOfertas()
                {
                    Oferta = GetStringValue(row, "Oferta"),
                    CodPro = codPro,
                    DescricaoProduto = ImprimirDescricaoLonga.Valor == "S" ? GetStringValue(row , "DescricaoLongaProduto") : GetStringValue(row , "DescricaoProduto"),
                    ClasseProduto = GetStringValue(row, "ClasseProduto"),
                    NomeClasse = GetStringValue(row, "NomeClasse"),
                    PrecoOferta = GetDecimalValue(row, "PrecoOferta"),
                    QuantidadeOfertada = GetDecimalValue(row, "QuantidadeOfertada"),
                    PrecoAtacado = isComAtacado ? GetDecimalValue(row, "PrecoAtacado") : null,
                    QuantidadeAtacado = isComAtacado ? GetDecimalValue(row, "QuantidadeAtacado") : null,
                    Inicio = GetDateTimeValue(row, "Inicio"),
                    Termino = GetDateTimeValue(row, "Termino"),
                    ComissaoOferta = GetDecimalValue(row, "ComissaoOferta"),
                    CodInterno = GetStringValue(row, "CodInterno"),
                    AreaVenda = GetStringValue(row, "AreaVenda"),
                    PrecoVenda = GetDecimalValue(row, "PrecoVenda"),
                    Lote = lote,
                    CondicaoPagamento = condicoesPagamento,
                    Filiais = filiaisPorPromocao.TryGetValue(oidPromocao, out var filial) ? filial : "Nenhuma"
                };
            });
            
            // ToList runs the deferred Select once, so Dados holds finished rows.
            Dados = dadosConvertidos.ToList();
            return ResultadoOperacao<ListaDeOfertaDataset>.Sucesso(this);
        }
        
        /// <summary>
        /// Assembles the main SELECT text; each call reads the three branch settings again, and
        /// they decide which columns and joins are added.
        /// </summary>
        public string ObterConsultaPrincipal()
        {
            var hasAreaVenda      = _ParamListaOfertaPorAreaVendas(dbContext, ParametrosImutaveis.OidFilial);
            var hasComissao       = _ParamTrabalhaComComissao(dbContext, ParametrosImutaveis.OidFilial);
            var isComAtacado      = UsaAtacado();

            var consulta = new StringBuilder();
            consulta.AppendLine("SELECT");
            consulta.AppendLine("    P.Oid, ");
            consulta.AppendLine("    IT.NOME AS Oferta,");
            consulta.AppendLine("    PC.CODPRO AS CodPro,");
            consulta.AppendLine("    PC.DESCR AS DescricaoProduto,");
            consulta.AppendLine("    CP.DescricaoLonga AS DescricaoLongaProduto,");
            consulta.AppendLine("    PC.CLASPROD AS ClasseProduto,");
            consulta.AppendLine("    CL.DESCR AS NomeClasse,");
            consulta.AppendLine("    PP.Preco AS PrecoOferta,");
            consulta.AppendLine("    PC.PrecoVen AS PrecoVenda,");
            consulta.AppendLine("    PP.QtdeOfertada AS QuantidadeOfertada,");
            consulta.AppendLine("    P.Inicio,");
            consulta.AppendLine("    P.Termino,");
            // With commission off the column is the constant 0, so ComissaoOferta exists in every
            // row either way.
            consulta.AppendLine($"    {(hasComissao ? "P.ComisOferta" : "0")} AS ComissaoOferta,");
            consulta.AppendLine("    ISNULL(PC.CodInterno, '') AS CodInterno,");

            // The wholesale lines end with commas because the two sales-area columns always follow
            // as the last select items.
            if (isComAtacado)
            {
                consulta.AppendLine("    PP.PrecoAtacado AS PrecoAtacado,");
                consulta.AppendLine("    PP.QtdeAtacado AS QuantidadeAtacado,");
            }

            // Without sales areas the same two aliases are produced as constants, so the row shape
            // matches in both cases.
            if (hasAreaVenda)
            {
                consulta.AppendLine("    AV.AreaVend,");
                consulta.AppendLine("    AV.Descr AS AreaVenda");
            }
            else
            {
                consulta.AppendLine("    0 AS AreaVend,");
                consulta.AppendLine("    '' AS AreaVenda");
            }
            // All joins are inner joins, so a product lacking a class, a complement row or, with
            // areas on, an area price row drops out of the report.
            consulta.AppendLine("FROM Promocao_R P");
            consulta.AppendLine("JOIN Item IT ON P.OID = IT.OID");
            consulta.AppendLine("JOIN ProdutoPromocao PP ON P.OID = PP.rPromocao");
            consulta.AppendLine("JOIN ProdutoCad PC ON PP.CodigoExterno1 = PC.CodPro");
            consulta.AppendLine("JOIN ClassifCad CL ON PC.ClasProd = CL.ClasProd");
            consulta.AppendLine("JOIN ComplementoProduto CP ON PC.CodPro = CP.CodPro");
            

            if (hasAreaVenda)
            {
                consulta.AppendLine("INNER JOIN AreaPreCad AP ON PP.AreaVend = AP.AreaVend AND PC.CodPro = AP.CodPro");
                consulta.AppendLine("INNER JOIN AreaVenCad AV ON PP.AreaVend = AV.AreaVend");
            }

            consulta.AppendLine("WHERE P.OID <> 7");

            // Keeps promotions valid for the whole chosen day: for day D, the start must be at or
            // before D 00:00:00 and the end at or after D 23:59:59.
            if (FiltroDefinido(DataEntreValidadeInicialFinal) && DataEntreValidadeInicialFinal?.Valor is { } dataFiltro)
            {
                var dataInicio = dataFiltro.Date;
                var dataFim = dataFiltro.Date.AddDays(1).AddSeconds(-1);

                // Dates are written inline as quoted literals in year-month-day hour:minute:second
                // form.
                var dataInicioSql = $"'{dataInicio:yyyy-MM-dd HH:mm:ss}'";
                var dataFimSql = $"'{dataFim:yyyy-MM-dd HH:mm:ss}'";

                consulta.AppendLine($"AND {dataInicioSql} >= P.Inicio");
                consulta.AppendLine($"AND {dataFimSql} <= P.Termino");
            }
            // Each list filter renders its own condition for the named column through ToSqlWhere.
            if (FiltroDefinido(ListaOfertas))
            {
                consulta.AppendLine($"AND {ListaOfertas.ToSqlWhere("P.OID")}");
            }

            if (FiltroDefinido(ListaFornecedores))
            {
                consulta.AppendLine($"AND {ListaFornecedores.ToSqlWhere("PC.CodFor")}");
            }

            if (FiltroDefinido(Classes))
            {
                consulta.AppendLine($"AND {Classes.ToSqlWhere("PC.ClasProd")}");
            }

            // Same S-only rule as the header parameter, so the query and the header agree.
            if (PrecoOfertaMaiorQueZero.FiltroPreenchido() && PrecoOfertaMaiorQueZero.Valor == "S")
            {
                consulta.AppendLine("AND PP.Preco > 0");
            }

            // With areas on, lines within a promotion are also grouped by area name before class
            // and product.
            if (hasAreaVenda){
                consulta.AppendLine("ORDER BY P.CriadoEm, P.OID, AV.Descr, PC.ClasProd, PC.CodPro");
            }
            else{
                consulta.AppendLine("ORDER BY P.CriadoEm, P.OID, PC.ClasProd, PC.CodPro");
            }

            return consulta.ToString();
        }

        /// <summary>
        /// Returns false while ParamTrabalhaComAtacado is still unset.
        /// </summary>
        private bool UsaAtacado()
        {
            return "Sim" == ParamTrabalhaComAtacado;
        }

        /// <summary>
        /// Oids are joined directly into an IN list; _Carregar only calls this with at least one
        /// Oid, since an empty IN () is not valid SQL.
        /// </summary>
        public string ObterConsultaCondicoesPagamento(List<int> oidsPromocao)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendLine(" SELECT ");
            sql.AppendLine("   PP.rPromocao AS OidPromocao ");
            sql.AppendLine(" , I.Nome AS NomePlanoPagamento ");
            sql.AppendLine(" FROM ");
            sql.AppendLine("   PromocaoPlano PP ");
            sql.AppendLine(" INNER JOIN ");
            sql.AppendLine("   Item I ON PP.rPlanoDePagamento = I.OID ");
            sql.AppendLine(" WHERE ");
            sql.AppendLine($" PP.rPromocao IN ({string.Join(",", oidsPromocao)})");
            sql.AppendLine(" ORDER BY ");
            sql.AppendLine("   PP.rPromocao, I.Nome");

            return sql.ToString();
        }

        /// <summary>
        /// One row per authorized branch of each promotion, sorted so the joined text lists
        /// branches by name.
        /// </summary>
        public string ObterConsultaFiliais(List<int> oidsPromocao)
        {
            var sql = new StringBuilder();

            sql.AppendLine("SELECT");
            sql.AppendLine("  IA.rItem AS OidPromocao,");
            sql.AppendLine("  FC.Filial");
            sql.AppendLine("FROM ItemAutorizado IA");
            sql.AppendLine("INNER JOIN FilialCad FC ON IA.rPessoa = FC.OID");
            sql.AppendLine($"WHERE IA.rItem IN ({string.Join(",", oidsPromocao)})");
            sql.AppendLine("ORDER BY IA.rItem, FC.Filial");

            return sql.ToString();
        }

        public string ObterConsultaLotes(List<int> oidsPromocao)
        {
            var sql = new StringBuilder();

            sql.AppendLine("SELECT DISTINCT");
            sql.AppendLine("  PP.rPromocao AS OidPromocao,");
            sql.AppendLine("  PP.CodigoExterno1 AS CodPro,");
            sql.AppendLine("  ISNULL(LP.LoteInterno, 'Todos') AS Lote");
            sql.AppendLine("FROM ProdutoPromocao PP");
            sql.AppendLine("INNER JOIN ItemAutorizado IA ON PP.rPromocao = IA.rItem");
            sql.AppendLine("INNER JOIN FilialCad FC ON IA.rPessoa = FC.OID");
            sql.AppendLine("LEFT JOIN LotePromocao LP ON PP.rPromocao = LP.rPromocao AND PP.CodigoExterno1 = LP.CodPro");
            sql.AppendLine("WHERE PP.rPromocao IN (" + string.Join(",", oidsPromocao) + ")");
            sql.AppendLine("  AND EXISTS (");
            sql.AppendLine("    SELECT 1 FROM ItemFilEst IFE");
            sql.AppendLine("    WHERE IFE.CodPro = PP.CodigoExterno1");
            sql.AppendLine("      AND IFE.Filial = FC.Filial");
            sql.AppendLine("      AND IFE.ControleLote = 1");
            sql.AppendLine("  )");

            return sql.ToString();
        }
        
        /// <summary>
        /// Missing or null cells give an empty string; other values are converted to text and
        /// trimmed of surrounding spaces.
        /// </summary>
        private string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return "";
            return row[key].ToString()?.Trim() ?? "";
        }
        
        /// <summary>
        /// Missing or null gives 0; other values go through Convert.ToDecimal, which throws on text
        /// that is not a number.
        /// </summary>
        private decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return 0m;
            return Convert.ToDecimal(row[key]);
        }
        
        /// <summary>
        /// Missing or null gives 0, so a row lacking Oid would be grouped under promotion 0.
        /// </summary>
        private int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Missing or null gives null rather than DateTime.MinValue, which keeps Inicio and Termino
        /// empty instead of a default date.
        /// </summary>
        private DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return null;
            return Convert.ToDateTime(row[key]);
        }
        
        /// <summary>
        /// Reads a branch setting by internal name; only the value S counts as on, and a null
        /// result or value reads as off.
        /// </summary>
        private static bool _ParamListaOfertaPorAreaVendas(EnterpriseDBContext dbContext, int oidFilial)
        {
            var param = new ObterParametroInput
            {
                OidItem = oidFilial,
                NomeInterno = "LISTA_OFERTA_POR_AREA_DE_VENDAS"
            };

            var resultado = new ObterParametros().Executar(param, dbContext, true);
            return resultado?.Resultado?.Valor == "S";
        }
        
        /// <summary>
        /// Same lookup pattern, deciding whether the commission column is real or the constant 0.
        /// </summary>
        private static bool _ParamTrabalhaComComissao(EnterpriseDBContext dbContext, int oidFilial)
        {
            var param = new ObterParametroInput
            {
                OidItem = oidFilial,
                NomeInterno = "TRABALHA_COM_COMISSAO_PARA_GRUPO_PRODUTOS_EM_OFERTA"
            };

            var resultado = new ObterParametros().Executar(param, dbContext, true);
            return resultado?.Resultado?.Valor == "S";
        }
        
        /// <summary>
        /// Same lookup pattern; its result reaches ParamTrabalhaComAtacado through
        /// _MontarParametroSimNao.
        /// </summary>
        private static bool _ParamTrabalhaComAtacado(EnterpriseDBContext dbContext, int oidFilial)
        {
            var param = new ObterParametroInput
            {
                OidItem = oidFilial,
                NomeInterno = "OFERTA_VALOR_DIFERENCIADO_QUANTIDADE_VENDIDA_ATACADO"
            };

            var resultado = new ObterParametros().Executar(param, dbContext, true);
            return resultado?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// One flattened report line per promotion product; PrecoAtacado and QuantidadeAtacado are
        /// null when wholesale is off, and Lote, CondicaoPagamento and Filiais hold comma-joined
        /// text from the follow-up queries.
        /// </summary>
        public sealed class ObjetoFinalGrupoDeOfertas
        {
            public string Oferta { get; set; }
            public string CodPro { get; set; }
            public string DescricaoProduto { get; set; }
            public string DescricaoLongaProduto { get; set; }
            public string ClasseProduto { get; set; }
            public string NomeClasse { get; set; }
            public decimal PrecoOferta { get; set; }
            public decimal QuantidadeOfertada { get; set; }
            public decimal? PrecoAtacado { get; set; }
            public decimal? QuantidadeAtacado { get; set; }
            
            public DateTime? Inicio { get; set; }
            
            public DateTime? Termino { get; set; }
            public decimal ComissaoOferta { get; set; }
            public string CodInterno { get; set; }
            public string AreaVenda { get; set; }
            public decimal PrecoVenda { get; set; }
            public string Lote { get; set; }
            public string CondicaoPagamento { get; set; }
            public string Filiais { get; set; }
           
        }

    }
}
