/*
 * Builds report R0031, which lists rows of the LogOperCad operation log filtered by period,
 * branch, user, option, document number and product codes. _InicializaFiltros wraps the raw
 * FiltrosRelatorioR0031 values in Lib filter objects. The filter properties stay null until it
 * runs, so _InicializaParametros and ObterConsultaPrincipal both rely on it. _Carregar runs the
 * generated SQL, fetches client and supplier names in two batch queries, and maps each dictionary
 * row into an ObjetoFinalOcorrenciaLog placed in Dados. The Param* properties hold readable
 * summaries of the applied filters, with "Não" marking an unset filter.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros.ControleDeEstoque;
using System.Text;
using static Enterprise.Utils.Parametros;
using System.Linq;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases;

namespace Enterprise.Datasets.Logs
{
    [Lib.Relatorio("R0031")]
    public class OcorrenciasDeLogDataSet : Lib.Dataset<OcorrenciasDeLogDataSet>
    {
        public OcorrenciasDeLogDataSet(
            EnterpriseDBContext dbContext,
            FiltrosRelatorioR0031 filtros,
            Lib.ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "31";
        }

        #region FILTROS
        public Lib.FiltroIgual<string> Filial { get; set; }
        public Lib.FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public Lib.FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public Lib.FiltroIgual<int?> Usuario { get; set; }
        public Lib.FiltroIgual<string> Opcao { get; set; }
        public Lib.FiltroIgual<string> NumeroNota { get; set; }
        public Lib.FiltroIn<string[]> ListaCodigoProduto { get; set; }
        #endregion

        #region PARÂMETROS

        [Lib.Parametro]
        public string? ParamFilialSelecionada { get; set; }
        [Lib.Parametro]
        public string? ParamPeriodo { get; set; }
        [Lib.Parametro]
        public string? ParamUsuarioSelecionado { get; set; }
        [Lib.Parametro]
        public string? ParamOpcaoSelecionada { get; set; }
        [Lib.Parametro]
        public string? ParamNumeroNotaSelecionado { get; set; }
        [Lib.Parametro]
        public string? ParamProdutoSelecionado { get; set; }
        [Lib.Parametro]
        public string? ParamListaCodigoProduto { get; set; }

        #endregion

        #region VALIDAÇÕES
        /// <summary>
        /// Validation always passes and sets no error, so any filter may be left empty.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
        {
            erroSistema = null;

            return true;
        }
        #endregion

        protected override void _InicializaFiltros()
        {
            var filtroUsuario = (FiltrosRelatorioR0031)Filtros!;

            Filial = new(filtroUsuario.Filial);
            DataInicial = new(filtroUsuario.DataInicial);
            DataFinal = new(filtroUsuario.DataFinal);
            Usuario = new(filtroUsuario.Usuario);
            Opcao = new(filtroUsuario.Opcao);
            NumeroNota = new(filtroUsuario.NumeroNota);
            // Unlike the other filters, the product-code filter is also given the database
            // context.
            ListaCodigoProduto = new(filtroUsuario.ListaCodigoProduto, dbContext);
        }
        protected override void _InicializaParametros()
        {
            // Four cases build the period caption: each missing side is shown as the __/__/____
            // placeholder. For example, a start date alone gives "<start> até __/__/____".
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial) && !FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (!FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodo = $"__/__/____ até __/__/____";
            }

            ParamFilialSelecionada = Filial.FiltroPreenchido() ? Filial.Valor : "Não";
            // The user filter holds an OID, so the caption shows the user's name looked up by
            // ObterNomeDeUsuario rather than the number.
            ParamUsuarioSelecionado = Usuario.FiltroPreenchido() ? ObterNomeDeUsuario(Usuario.Valor) : "Não";
            ParamOpcaoSelecionada = Opcao.FiltroPreenchido() ? Opcao.Valor : "Não";
            ParamNumeroNotaSelecionado = NumeroNota.FiltroPreenchido() ? NumeroNota.Valor : "Não";
            // "Sim" needs a filled filter with at least one code, so an empty array counts as
            // "Não". In that case the product list caption is also "Não" and the stock-parameter
            // lookup is skipped.
            ParamProdutoSelecionado = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor!.Any() ? "Sim" : "Não";
            ParamListaCodigoProduto = ParamProdutoSelecionado == "Não" ? "Não" : ObterCodigoOuReferenciaProdutos(dbContext);

        }
        /// <summary>
        /// One output row of the report. _Carregar fills every string property with trimmed text or
        /// "", never null. DataHora is null when the column is absent or null.
        /// </summary>
        public sealed class ObjetoFinalOcorrenciaLog
        {
            public string Opcao { get; set; }
            public string Sistema { get; set; }
            public DateTime? DataHora { get; set; }
            public string Usuario { get; set; }
            public string Operacao { get; set; }
            public string Filial { get; set; }
            public string NumeroDocumento { get; set; }
            public string NumeroOrdem { get; set; }
            public string ClienteFornecedor { get; set; }
            public string Produto { get; set; }
            public string Referencia { get; set; }
            public string HistoricoAlteracao { get; set; }
        }

        public override ResultadoOperacao<OcorrenciasDeLogDataSet> _Carregar()
        {
            string sql = ObterConsultaPrincipal();

            // Each result row is a dictionary from column alias, as named in
            // ObterConsultaPrincipal, to value.
            var resultados = ExecutarSQL.DictAsObject(sql, dbContext);

            // Buscar todos os nomes de clientes de uma vez (otimização)
            var codigosClientes = resultados
                .Where(r => r.ContainsKey("CodClie") && r["CodClie"] != null)
                .Select(r => Convert.ToInt32(r["CodClie"]))
                .Distinct()
                .ToList();

            // The placeholder -1 keeps the IN list non-empty, so the name queries below remain
            // valid SQL when no row carries a client code.
            if (!codigosClientes.Any()) codigosClientes.Add(-1);

            
            // Client names are keyed by OID. ToDictionary throws if the query returns the same OID
            // twice.
            var nomesClientes = ExecutarSQL.DictAsObject($@"
        SELECT OID, Nome FROM ClienteCad 
        WHERE OID IN ({string.Join(",", codigosClientes)})", dbContext)
                .ToDictionary(r => Convert.ToInt32(r["OID"]), r => r["Nome"].ToString().Trim());

            // Supplier names are looked up with the same list of codes and are used only where a
            // code has no client entry.
            var nomesFornecedores = ExecutarSQL.DictAsObject($@"
        SELECT OID, Nome FROM ForneceCad 
        WHERE OID IN ({string.Join(",", codigosClientes)})", dbContext)
                .ToDictionary(r => Convert.ToInt32(r["OID"]), r => r["Nome"].ToString().Trim());

            var dadosFinais = resultados.Select(row =>
            {
                // A row without CodClie uses code 0, which leaves the name blank unless a record
                // with OID 0 exists.
                int codClie = row.ContainsKey("CodClie") && row["CodClie"] != null ? Convert.ToInt32(row["CodClie"]) : 0;
                // ClienteFornecedor prefers the client name, then the supplier name for the same
                // code, then "".
                return new ObjetoFinalOcorrenciaLog
                {
                    Opcao = GetStringValue(row, "Opcao"),
                    Sistema = GetStringValue(row, "Sistema"),
                    DataHora = GetDateTimeValue(row, "DataHora"),
                    Usuario = GetStringValue(row, "Usuario"),
                    Operacao = GetStringValue(row, "Operacao"),
                    Filial = GetStringValue(row, "Filial"),
                    NumeroDocumento = GetStringValue(row, "NumeroDocumento"),
                    NumeroOrdem = GetStringValue(row, "NumeroOrdem"),
                    Produto = GetStringValue(row, "Produto"),
                    Referencia = GetStringValue(row, "Referencia"),
                    HistoricoAlteracao = GetStringValue(row, "HistoricoAlteracao"),
                    ClienteFornecedor = nomesClientes.GetValueOrDefault(codClie) ??
                                  nomesFornecedores.GetValueOrDefault(codClie) ?? ""
                };
            }).ToList();

            // Dados is replaced as a whole on each load, not appended to.
            Dados = dadosFinais;
            return ResultadoOperacao<OcorrenciasDeLogDataSet>.Sucesso(this);
        }

        public string ObterConsultaPrincipal()
        {
            var sqlBuilder = new StringBuilder();

            sqlBuilder.AppendLine("SELECT");
            sqlBuilder.AppendLine("    log.Opcao,");
            sqlBuilder.AppendLine("    log.Sist AS Sistema,");
            sqlBuilder.AppendLine("    log.CodClie,");
            sqlBuilder.AppendLine("    log.Data AS DataHora,");
            sqlBuilder.AppendLine("    I.Nome as Usuario,");
            sqlBuilder.AppendLine("    log.CodOpera AS Operacao,");
            sqlBuilder.AppendLine("    log.Filial,");
            sqlBuilder.AppendLine("    log.NumDoc AS NumeroDocumento,");
            sqlBuilder.AppendLine("    log.NumOrd AS NumeroOrdem,");
            // An empty placeholder column; the real name is filled in _Carregar from the batch
            // lookups.
            sqlBuilder.AppendLine("    '' AS ClienteFornecedor,");
            sqlBuilder.AppendLine("    log.CodPro AS Produto,");
            sqlBuilder.AppendLine("    log.Referencia,");
            sqlBuilder.AppendLine("    log.HistoricoAlteracao");
            sqlBuilder.AppendLine("FROM LogOperCad log");
            // Because this is an inner join on Item, log rows whose USUARIO has no Item record are
            // left out of the report.
            sqlBuilder.AppendLine("INNER JOIN Item I on log.USUARIO = i.OID");

            var subQueryFilial = new StringBuilder();
            // The branch join is limited to the current company through
            // ParametrosImutaveis.OidEmpresa.
            subQueryFilial.Append($"LEFT JOIN FilialCad FC ON FC.Filial = log.Filial AND FC.CodEmpresa = {ParametrosImutaveis.OidEmpresa}");
            // With no explicit branch filter, the report is limited to the branches the logged-in
            // user is authorised for.
            if (!Filial.FiltroPreenchido())
            {
                var filiaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario()
                    .Executar(ParametrosImutaveis.OidUsuario, dbContext);

                if (filiaisAutorizadas.Resultado.Filiais.Any())
                {
                    var oidFiliaisPermitidas = filiaisAutorizadas
                        .Resultado
                        .Filiais
                        .Select(f => f.Oid)
                        .ToArray();

                    // Turning the join into INNER JOIN with an OID IN-list drops log rows whose
                    // branch is not authorised. If the user has no authorised branches, the join
                    // stays LEFT and no branch restriction applies.
                    subQueryFilial.Replace("LEFT JOIN", "INNER JOIN");
                    subQueryFilial.Append($" AND {SqlHelper.ToSqlWhereIn("FC.OID", oidFiliaisPermitidas)}");
                }
            }
            sqlBuilder.AppendLine(subQueryFilial.ToString());

            // WHERE 1=1 lets every optional condition below begin with AND, whichever of them are
            // present.
            sqlBuilder.AppendLine("WHERE 1=1");

            // DataInicial is a greater-or-equal filter and DataFinal a less-or-equal one, both on
            // log.Data, so together they form an inclusive range.
            if (FiltroDefinido(DataInicial))
                sqlBuilder.AppendLine($"AND {DataInicial.ToSqlWhere("log.Data")}");

            if (FiltroDefinido(DataFinal))
                sqlBuilder.AppendLine($"AND {DataFinal.ToSqlWhere("log.Data")}");

            if (FiltroDefinido(Filial))
                sqlBuilder.AppendLine($"AND {Filial.ToSqlWhere("log.Filial")}");

            if (FiltroDefinido(Usuario))
                sqlBuilder.AppendLine($"AND {Usuario.ToSqlWhere("log.Usuario")}");

            if (FiltroDefinido(Opcao))
                sqlBuilder.AppendLine($"AND {Opcao.ToSqlWhere("log.Opcao")}");

            if (FiltroDefinido(NumeroNota))
                sqlBuilder.AppendLine($"AND {NumeroNota.ToSqlWhere("log.NumDoc")}");

            // Whenever product codes are filtered, an upper bound of 7 on log.NumOrd is always
            // added along with the code condition.
            if (FiltroDefinido(ListaCodigoProduto))
                sqlBuilder.AppendLine($"AND {ListaCodigoProduto.ToSqlWhere("log.CodPro")} AND log.NumOrd <= 7");

            // Rows come out grouped by user OID and, within each user, in date order.
            sqlBuilder.AppendLine("ORDER BY log.Usuario, log.Data");

            return sqlBuilder.ToString();
        }



        #region FUNÇÕES PRIVADAS
        /// <summary>
        /// Builds the product caption text. When the company's stock-movement key parameter equals
        /// "R", the text is delegated to Lib.MontarListaFiltro.CodigosInternosProdutos. Otherwise
        /// the filter's own codes are sorted and joined with ", ".
        /// </summary>
        private string ObterCodigoOuReferenciaProdutos(EnterpriseDBContext dbContext)
        {

            if (!ListaCodigoProduto.FiltroPreenchido()) return string.Empty;

            var codigosOuReferencias = string.Empty;
            var parametroChaveDeMovimentacaoDoEstoque = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);

            if (parametroChaveDeMovimentacaoDoEstoque == "R")
            {
                codigosOuReferencias = Lib.MontarListaFiltro.CodigosInternosProdutos(dbContext, ListaCodigoProduto);
            }
            else
            {
                // The array is cloned before sorting so that the filter's Valor array keeps its
                // order. With the default string comparer, {"30","100","2"} becomes "100, 2, 30".
                var result = (string[])ListaCodigoProduto.Valor!.Clone();

                Array.Sort(result);

                codigosOuReferencias = string.Join(", ", result);
            }
            return codigosOuReferencias;
        }

        /// <summary>
        /// Reads the CHAVE_MOVIMENTACAO_ESTOQUE parameter of the given company. A null at any level
        /// of the result returns "", which sends the caller into the sorted-codes branch.
        /// </summary>
        private string ParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            var chaveDeMovimentacaoDoEstoqueInput = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = oidEmpresa
            };

            var parametroChaveDeMovimentacaoDoEstoque = new ObterParametros()
                .Executar(chaveDeMovimentacaoDoEstoqueInput, dbContext, true);

            if (parametroChaveDeMovimentacaoDoEstoque == null || parametroChaveDeMovimentacaoDoEstoque.Resultado == null || parametroChaveDeMovimentacaoDoEstoque.Resultado.Valor == null)
            {
                return string.Empty;
            }

            return parametroChaveDeMovimentacaoDoEstoque.Resultado.Valor;
        }

        private int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;

            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// A missing key or null value gives "". Any other value is converted with ToString and
        /// trimmed.
        /// </summary>
        private string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";

            return row[key].ToString().Trim();
        }

        /// <summary>
        /// A missing key or null value gives null. Convert.ToDateTime throws FormatException when a
        /// string value is not a date.
        /// </summary>
        private DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;

            return Convert.ToDateTime(row[key]);
        }

        /// <summary>
        /// Resolves a user OID to the Item name through the Usuario–Item join and takes only the
        /// first row. It returns "" when the user filter is unset or no matching row or Nome column
        /// exists.
        /// </summary>
        private string ObterNomeDeUsuario(int? oidUsuario)
        {
            var nomeUsuario = "";
            if (Usuario.FiltroPreenchido())
            {
                var usuario = ExecutarSQL.DictAsObject(
                    $@"SELECT TOP 1 I.Nome FROM Usuario U
                                                    INNER JOIN Item I ON U.OID = I.OID
                                                  WHERE U.OID = {oidUsuario}",
                    dbContext).FirstOrDefault();

                if (usuario != null && usuario.ContainsKey("Nome"))
                {
                    nomeUsuario = usuario["Nome"].ToString().Trim();
                }
            }

            return nomeUsuario;
        }
        #endregion
    }
}
