/*
 * Builds the accounts-payable payment report tagged R0048 from a set of input filters.
 * `_ExecutarValidacoes` checks the raw filters first. `_InicializaFiltros` then turns them into
 * filter objects, and `_InicializaParametros` turns those objects into display strings for the
 * report header. `_Carregar` runs a UNION ALL of two queries: one for acts of type 2372 and one
 * for acts of type 23724 reached through AGRUPAMENTO. It folds consecutive rows of the same
 * `OidAcao` into one output object whose principal, discount and charge totals are sums. The steps
 * share the filter properties, so filters must be built before parameters, and parameters before
 * loading, because the load and query code read `ParametroMostrarFonteReceita` and
 * `ParametroMostrarFornecedorAntecipado`.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Oids;
using GalraRo.Core;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.ProjetoWeb.Core;

namespace Enterprise.Datasets.ContaPagar
{
    /// <summary>
    /// Dataset for report R0048. Filter properties are filled by `_InicializaFiltros`, display
    /// strings by `_InicializaParametros`, and the loaded rows end up in `Dados`.
    /// </summary>
    [Relatorio("R0048")]
    public class AnaliticoBaixasContaPagarDataSet : Dataset<AnaliticoBaixasContaPagarDataSet>
    {
        #region Opções de filtro
        /// <summary>
        /// The first `StringValue` argument ("A", "C", "S") is the text matched against the
        /// incoming `ContidoBordero` string. An unknown or missing value falls back to `Ambos`,
        /// which adds no borderô condition.
        /// </summary>
        public enum OpcoesContidoBordero
        {
            [StringValue("A", "Ambos")]
            Ambos = 1,
            [StringValue("C", "Em Borderô")]
            EmBordero = 2,
            [StringValue("S", "Sem Borderô")]
            SemBordero = 3
        }

        /// <summary>
        /// Values are the numbers accepted in `OrdemRelatorio`. Validation also accepts 0, which
        /// `_InicializaFiltros` turns into 1 (`Emitente`).
        /// </summary>
        public enum OrdenacaoRelatorioAnaliticoBaixasCP
        {
            [Description("Emitente")]
            Emitente = 1,
            [Description("Vencimento")]
            Vencimento = 2,
        }
        #endregion

        #region Parâmetros

        // Filial da Conta a Pagar
        public FiltroIn<int[]> ListaFiliais { get; set; }

        // Conta de Pagamento
        public FiltroIn<int[]> ListaContasDePagamento { get; set; }

        // Emitente da Conta a Pagar
        public FiltroIn<int[]> ListaEmitentes { get; set; }

        // Tipo de Operação da Conta a Pagar
        public FiltroIn<int[]> ListaTpOs { get; set; }

        // Período do Vencimento do Documento a Pagar
        public FiltroPeriodo PeriodoVencimento { get; set; }

        // Período do Pagamento do Documento a Pagar
        public FiltroPeriodo PeriodoPagamento { get; set; }

        /// <summary>
        /// Filtra pelo fornecedor antecipado
        /// </summary>
        public FiltroOID FornecedorAntecipado { get; set; }

        // Tipo do Documento
        public FiltroIn<int[]> ListaTiposDeDocumento { get; set; }

        // Tipo de Pagamento da Conta Pagar
        public FiltroIn<int[]> ListaTiposDePagamento { get; set; }

        // Numero do Movimento
        public FiltroIgual<string> NumeroMovimento { get; set; }

        // Opção que filtra relacionado com bordero, existente com bordero, existente sem bordero.
        public OpcoesContidoBordero ContidoBordero { get; set; }

        // Lista de borderos
        public FiltroIn<int[]> ListaBorderos { get; set; }

        // Codigo do documento Recebimento
        public FiltroOID DocumentoRecebimento { get; set; }

        // Mostra a razão social do fornecedor
        public bool MostrarRazaoSocialFornecedor { get; set; }

        // Usuário da baixa
        public FiltroOID UsuarioDaBaixa { get; set; }

        // Lista de fontes receita
        public FiltroIn<int[]> ListaFontesReceita { get; set; }

        #endregion

        #region CSharp -> sugestões
        /// <summary>
        /// Holds the `Nome` of the selected output format, or null when none was selected. It is
        /// set in `_InicializaFiltros`.
        /// </summary>
        private string FormatoDeSaida { get; set; }

        #endregion

        #region Metodos públicos

        /// <summary>
        /// Main constructor: hands context, filters and immutable parameters to the base, then sets
        /// the access menu code to "33" and selects JSON serialization.
        /// </summary>
        public AnaliticoBaixasContaPagarDataSet(EnterpriseDBContext dbContext, FiltrosAnaliticoBaixasContaPagar filtros, ParametrosImutaveis parametrosImutaveis)
             : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "33";
            SerializarFormato = FormatoSerializacao.Json;
        }

        /// <summary>
        /// Passes no context, filters or immutable parameters. The other methods read `dbContext`,
        /// `Filtros` and `ParametrosImutaveis`, so a loaded report needs the other constructor.
        /// </summary>
        public AnaliticoBaixasContaPagarDataSet()
        {
        }

        #endregion

        #region Parâmetros de relatório
        // Exibe a filial da Conta a Pagar
        [Parametro]
        public string ParametroListaFiliais { get; set; }

        // Exibe os Emitentes da Conta a Pagar
        [Parametro]
        public string ParametroListaEmitentes { get; set; }

        // Exibe os Tipo de Operação da Conta a Pagar
        [Parametro]
        public string ParametroListaTpOs { get; set; }

        // Exibe o período do Vencimento do Documento a Pagar
        [Parametro]
        public string ParametroPeriodoVencimento { get; set; }

        // Exibe o período do Pagamento do Documento a Pagar
        [Parametro]
        public string ParametroPeriodoPagamento { get; set; }

        // Exibe a opção que filtra relacionado com bordero, existente com bordero, existente sem bordero
        [Parametro]
        public string ParametroContidoBordero { get; set; }

        // Exibe a lista de borderos
        [Parametro]
        public string ParametroListaBorderos { get; set; }

        // Exibe o fornecedor antecipado
        [Parametro]
        public string ParametroFornecedorAntecipado { get; set; }

        // Exibe os Tipos de Documento da Conta Pagar
        [Parametro]
        public string ParametroListaTiposDeDocumento { get; set; }

        // Exibe os Tipos de Pagamento da Conta Pagar
        [Parametro]
        public string ParametroListaTiposDePagamento { get; set; }
        // Exibe as Contas de Pagamento da Conta Pagar
        [Parametro]
        public string ParametroListaContasDePagamento { get; set; }
        /// <summary>
        /// Flag de igualdade para mostrar a razão social caso seja pessoa juridica
        /// </summary>
        [Parametro]
        public string ParametroMostrarRazaoSocialFornecedor { get; set; }

        // Exibe o usuário da baixa
        [Parametro]
        public string ParametroUsuarioDaBaixa { get; set; }

        // Exibe o número do movimento
        [Parametro]
        public string ParametroNumeroMovimento { get; set; }

        // Exibe o Codigo do documento Recebimento
        [Parametro]
        public string ParametroDocumentoRecebimento { get; set; }


        /// <summary>
        /// Ordem do relatório
        /// </summary>
        public int OrdemRelatorio { get; set; }

        // Exibe as Fontes de Receita
        [Parametro]
        public string ParametroListaFontesReceita { get; set; }

        // Exibe a ordem do relatorio
        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }

        //Parametro que informa se a fonte de receita é exibida
        [Parametro]
        public string ParametroMostrarFonteReceita { get; set; }

        //Parametro que informa se o fornecedor antecipado é exibido
        [Parametro]
        public string ParametroMostrarFornecedorAntecipado { get; set; }
        #endregion

        #region Validações

        /// <summary>
        /// Runs every rule in the pipeline against the raw filters and returns whether all passed.
        /// On failure it sets `erroSistema` with code E000A.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            // The out parameter must be assigned on every path, so it starts as null and stays
            // null when the data is valid.
            erroSistema = null;
            // Direct cast: a `Filtros` object of another type throws here, while a null one
            // reaches the pipeline's first rule.
            var parametros = (FiltrosAnaliticoBaixasContaPagar)Filtros;

            // Montar cadeia de validaçoes
            var validacao =
                new PipelineValidacoes<FiltrosAnaliticoBaixasContaPagar>(parametros)
                    .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                    .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                    // Validações de OID
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaFiliais), "ListaFiliais possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaTpOs), "ListaTpOs possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDeDocumento), "ListaTiposDeDocumento possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDePagamento), "ListaTiposDePagamento possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaEmitentes), "ListaEmitentes possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarOIDs(p.ListaContasDePagamento), "ListaContasDePagamento possui OID inválido.")
                    .Adicionar(p => Validadores.ValidarIDs(p.ListaFontesReceita), "ListaFontesReceita possui ID inválido.")
                    // Validação de Periodo 
                    .Adicionar(p => Validadores.ValidarPeriodo(p.PagamentoInicial, p.PagamentoFinal, false),
                        "Emissão Inicial não pode ser maior que Emissão Final.")
                    .Adicionar(p => Validadores.ValidarPeriodo(p.VencimentoInicial, p.VencimentoFinal, false),
                        "Vencimento Inicial não pode ser maior que Vencimento Final.")
                    // Validação de ordenação
                    .Adicionar(p => p.OrdemRelatorio == 0 || Enum.IsDefined(typeof(OrdenacaoRelatorioAnaliticoBaixasCP), p.OrdemRelatorio),
                        $"Ordem do relatório é inválida [{parametros.OrdemRelatorio}]!");

            // executar pipeline
            var retValidacao = validacao.Executar();
            // The pipeline's message replaces the "%mensagem" placeholder in the E000A text, so
            // the user sees the specific rule that failed inside the standard error wording.
            if (!retValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", retValidacao.Mensagem } })
                };
            }

            // False here makes `erroSistema` non-null. True leaves it null.
            return retValidacao.DadosValidos;
        }

        #endregion

        #region Inicialização dos filtros

        /// <summary>
        /// Copies each raw filter into its typed filter object, applying defaults: borderô option
        /// `Ambos`, order 1, and the user's authorized branches when no branch was given.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var input = (FiltrosAnaliticoBaixasContaPagar)Filtros;

            ListaFiliais = new FiltroIn<int[]>(input.ListaFiliais, dbContext);
            ListaEmitentes = new FiltroIn<int[]>(input.ListaEmitentes, dbContext);
            ListaTpOs = new FiltroIn<int[]>(input.ListaTpOs, dbContext);
            PeriodoVencimento = new FiltroPeriodo(input.VencimentoInicial, input.VencimentoFinal);
            PeriodoPagamento = new FiltroPeriodo(input.PagamentoInicial, input.PagamentoFinal);

            // An unrecognized or empty code yields null from the lookup and falls back to `Ambos`.
            ContidoBordero = EnumHelper.GetEnumFromStringValue<OpcoesContidoBordero>(input.ContidoBordero) ?? OpcoesContidoBordero.Ambos;
            ListaBorderos = new FiltroIn<int[]>(input.ListaBorderos, dbContext);

            FornecedorAntecipado = new FiltroOID(input.FornecedorAntecipado);
            UsuarioDaBaixa = new FiltroOID(input.UsuarioDaBaixa);
            // Movement numbers of zero or less become an empty string. Example: 0 gives "", 152
            // gives "152". The same filter is later tested with `FiltroPreenchido` before it is
            // shown or applied to `ATO.NOME`.
            NumeroMovimento = new FiltroIgual<string>(input.NumeroMovimento > 0 ? input.NumeroMovimento.ToString() : "");

            DocumentoRecebimento = new FiltroOID(input.DocumentoRecebimento);
            ListaTiposDeDocumento = new FiltroIn<int[]>(input.ListaTiposDeDocumento, dbContext);
            ListaTiposDePagamento = new FiltroIn<int[]>(input.ListaTiposDePagamento, dbContext);
            ListaContasDePagamento = new FiltroIn<int[]>(input.ListaContasDePagamento, dbContext);

            // Only the exact text "S" turns the option on. Null, "N" or lowercase "s" leave it
            // off, and the plain `FORN.NOME` column is selected instead.
            MostrarRazaoSocialFornecedor = input.MostrarRazaoSocialFornecedor == "S";
            ListaFontesReceita = new FiltroIn<int[]>(input.ListaFontesReceita, dbContext);
            // Any value of zero or less becomes 1, so `MontarClausulaOrderBy` and the displayed
            // order always start from a concrete choice.
            OrdemRelatorio = input.OrdemRelatorio > 0 ? input.OrdemRelatorio : 1;

            // The null-conditional access leaves `FormatoDeSaida` null when no output format was
            // selected, instead of throwing.
            FormatoDeSaida = input.FormatoSaidaSelecionado?.Nome;

            // Falls back to the branches the current user is authorized for, looked up by
            // `ParametrosImutaveis.OidUsuario`.
            if (!ListaFiliais.FiltroPreenchido())
            {
                // O Usuário não informou as filiais, portanto vou com o default das filiais do usuário
                var resultadoFiliais = new ListarFiliaisAutorizadasPorUsuario()
                    .Executar(ParametrosImutaveis.OidUsuario, dbContext);

                // Takes the `Oid` of each returned branch as the new filter value.
                ListaFiliais.Valor = resultadoFiliais.RBang().Filiais.Select(x => x.Oid).ToArray();
                // With no authorized branch the list becomes { 0 }, so the filter is never empty
                // and `MontarClausulaWhere` still adds a `CP.RDESTINATARIO` condition.
                if (ListaFiliais.Valor.Length == 0)
                {
                    // usa a filial 0 caso nao haja uma filial atribuida ao usuario.
                    ListaFiliais.Valor = new int[] { 0 };
                }
            }
        }

        #endregion

        #region Inicialização dos parâmetros de filtro

        /// <summary>
        /// Turns each filter into the text shown in the report header, resolving ids to names
        /// through the database. Each list passes "Não" as the second argument to
        /// `_MontarParametroString`. It reads the properties set by `_InicializaFiltros`, so it
        /// must run after it.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // The third argument `false` is passed only for branches, and not for the other name
            // lists.
            ParametroListaFiliais = _MontarParametroString(MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false), "Não");

            ParametroListaEmitentes = _MontarParametroString(MontarListaFiltro.NomesPessoas(dbContext, ListaEmitentes), "Não");
            ParametroListaTpOs = _MontarParametroString(MontarListaFiltro.NomesTpOs(dbContext, ListaTpOs), "Não");
            // Accounts, document types, payment types and borderôs share the generic
            // `NomesTabelaItem` lookup, so each id list resolves through the same item table.
            ParametroListaContasDePagamento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaContasDePagamento), "Não");
            ParametroListaTiposDeDocumento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeDocumento), "Não");
            ParametroListaTiposDePagamento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDePagamento), "Não");
            ParametroListaBorderos = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaBorderos), "Não");
            ParametroPeriodoPagamento = _MontarParametroPeriodo(PeriodoPagamento);
            ParametroPeriodoVencimento = _MontarParametroPeriodo(PeriodoVencimento);
            // `Ambos` is passed as the second argument, matching the value used as the fallback in
            // `_InicializaFiltros`.
            ParametroContidoBordero = _MontarParametroEnum(ContidoBordero, OpcoesContidoBordero.Ambos);
            ParametroMostrarRazaoSocialFornecedor = _MontarParametroSimNao(MostrarRazaoSocialFornecedor);

            // Both single-id filters resolve their own display name through `ObterNome` with the
            // current context.
            ParametroFornecedorAntecipado = _MontarParametroString(FornecedorAntecipado.ObterNome(dbContext), "Não");
            ParametroUsuarioDaBaixa = _MontarParametroString(UsuarioDaBaixa.ObterNome(dbContext), "Não");
            ParametroNumeroMovimento = _MontarParametroString(NumeroMovimento.FiltroPreenchido() ? NumeroMovimento.Valor.ToString() : "", "Não");
            // Shows the `CODIGO` column of the selected CONTAAPAGAR_R row rather than its OID.
            // When no document was chosen, no query runs and an empty string is passed.
            ParametroDocumentoRecebimento = _MontarParametroString(DocumentoRecebimento.FiltroPreenchido() ? ExecutarSQL.ObterColuna<String>("CODIGO", "CONTAAPAGAR_R", "OID", DocumentoRecebimento?.Valor, dbContext) : "", "Não");
            // Passes null as the second argument, unlike the borderô option, which passes `Ambos`.
            ParametroOrdemRelatorio = _MontarParametroEnum<OrdenacaoRelatorioAnaliticoBaixasCP>(OrdemRelatorio, null);
            ParametroListaFontesReceita = _MontarParametroString(MontarListaFiltro.NomesFontesReceita(dbContext, ListaFontesReceita), "Não");
            // Shows the revenue source column only when the FONTERECEITA table has at least one
            // row. `MontarSelectRelatorio` and `_Carregar` test this value against the literal
            // "Sim", so it decides both whether the column is selected and whether it is read.
            ParametroMostrarFonteReceita = _MontarParametroSimNao(ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM FONTERECEITA (NOLOCK)", dbContext));
            // Same pattern with the LOGANTECIPACAO table: it controls whether the
            // `FornecedorAntecipado` column and its join are added to both queries and read per
            // row.
            ParametroMostrarFornecedorAntecipado = _MontarParametroSimNao(ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM LOGANTECIPACAO (NOLOCK)", dbContext));
        }

        #endregion

        #region Metodos relatorio

        /// <summary>
        /// Runs the combined query and folds its rows into one object per financial action. Header
        /// fields come from the first row of each action, and every row adds its `Valor` to one of
        /// three totals according to its payment type or category.
        /// </summary>
        public override ResultadoOperacao<AnaliticoBaixasContaPagarDataSet> _Carregar()
        {
            // Builds the SQL text with its parameters. The conditional columns depend on the
            // `Parametro...` flags, so `_InicializaParametros` must already have run.
            var sql = MontarSelectRelatorio();

            // The `using` declaration closes the reader when the method ends, including when a
            // read throws.
            using var reader = sql.BuscarDadosDataReaderMU(dbContext);

            // Starts at 0, so the first row opens a new object unless its `OidAcao` is 0.
            var idAtoAnterior = 0;
            var retorno = new List<ObjetoFinalAnaliticoBaixasContaPagar>();

            while (reader.Read())
            {
                // `OidAcao` is the grouping key. `Oid`, `OidTipoPag` and `OidSuper` decide which
                // total the row's `Valor` goes to.
                var idAto = reader.GetValue<int>("OidAcao");
                var id = reader.GetValue<int>("Oid");
                var idTipo = reader.GetValue<int>("OidTipoPag");
                var idSuper = reader.GetValue<int>("OidSuper");
                ObjetoFinalAnaliticoBaixasContaPagar atual;

                // Grouping compares only with the previous row, so it relies on the ORDER BY
                // ending in `OidAcao, OidPagto` to keep each action's rows adjacent. Example: rows
                // with `OidAcao` 10, 10, 11 give two objects, and the first collects the values of
                // both rows of action 10.
                if (idAtoAnterior != idAto)
                {
                    atual = new ObjetoFinalAnaliticoBaixasContaPagar
                    {
                        Descricao = reader.GetString("Descricao"),
                        Fornecedor = reader.GetString("Fornecedor"),
                        Filial = reader.GetString("Filial"),
                        CodigoFilial = reader.GetString("CodigoFilial"),
                        LocalPagamento = reader.GetString("LocalPagamento"),
                        DocDeOrigem = reader.GetString("DocDeOrigem"),
                        Pagamento = reader.GetValue<DateTime>("Pagamento"),
                        Vencimento = reader.GetNullableValue<DateTime>("Vencimento"),
                        ValorOriginal = reader.GetValue<decimal>("ValorOriginal"),
                        TpO = reader.GetString("TpO"),
                        TipoDeDocumento = reader.GetString("TipoDocumento"),
                        Bordero = reader.GetString("Bordero"),
                        NumeroMovimento = reader.GetString("NumeroMovimento"),
                        FonteReceita = ParametroMostrarFonteReceita == "Sim" ? reader.GetString("FonteReceita") : "",
                        ContaPagamento = reader.GetString("ContaPagamento"),
                        DocumentoPagamento = reader.GetString("DocumentoPagamento"),
                        Oid = id,
                        OidAto = reader.GetValue<int>("OidAto"),
                        OidFornecedor = reader.GetValue<int>("OidFornecedor"),
                        Codigo = reader.GetString("Codigo"),
                        Serie = reader.GetString("Serie"),
                    };
                    // The `FornecedorAntecipado` column is added to the SELECT only under this
                    // same flag, so reading it is guarded by the identical test.
                    if (ParametroMostrarFornecedorAntecipado == "Sim")
                    {
                        atual.FornecedorAntecipado = reader.GetString("FornecedorAntecipado");
                    }

                    // The new object is appended before its totals are added. Later rows of the
                    // same action reach it again as the last element of the list.
                    retorno.Add(atual);
                    idAtoAnterior = idAto;
                }
                else
                {
                    // Reuses the last added object, which is the current action's object because
                    // the rows arrive grouped.
                    atual = retorno[^1];
                }

                // Payment types 2385 and 2386 go to `ValorPrincipal`. Otherwise the category's
                // parent decides between `ValorDescontos` and `ValorEncargos`, and a row matching
                // neither adds nothing. Example: an action with a 2385 row of 100, a discount row
                // of 5 and a charge row of 2 ends with 100, 5 and 2.
                if (idTipo.IsIn(2385,
                        2386))
                {
                    atual.ValorPrincipal += reader.GetValue<decimal>("Valor");
                }
                else if (idSuper == Enterprise.Oids.Oid.Categoria.DESCONTO)
                {
                    atual.ValorDescontos += reader.GetValue<decimal>("Valor");
                }
                else if (idSuper == Enterprise.Oids.Oid.Categoria.ENCARGO)
                {
                    atual.ValorEncargos += reader.GetValue<decimal>("Valor");
                }
            }
            reader.Dispose();

            // The folded list becomes the dataset content returned with the success result.
            Dados = retorno;
            return ResultadoOperacao<AnaliticoBaixasContaPagarDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Builds two queries with the same column list and joins them with UNION ALL. The first
        /// query takes acts of type 2372 and reads facts through `ATO.OID`. The second takes acts
        /// of type 23724, links them through AGRUPAMENTO with role 33978, and reads facts through
        /// `AG.RITEM`. In each, the OUTER APPLY counts the act's financial facts:
        /// `DocumentoPagamento` shows 'Diversos' when there is more than one fact, and
        /// `ContaPagamento` and `LocalPagamento` show 'Diversos' when there is more than one
        /// distinct paying source. Otherwise they show the MAX code or the single source.
        /// </summary>
        private SqlTextBuilder MontarSelectRelatorio()
        {
            // NORMAIS 
            SqlQueryBuilder sql = new SqlQueryBuilder();
            // SELECT
            sql.AddSelect("SELECT ATO.OID OidAto, CP.OID Oid, ATO.NOME NumeroMovimento, ATO.DATA Pagamento, ")
               .AddSelect("CP.CODIGO Codigo, CP.Serie, PAGTO.VALOR Valor, ATO.RTIPO OidTipoAto, FILIAL.FILIAL CodigoFilial, ")
               .AddSelect("FILIAL.NOME Filial, CP.VENCIMENTO Vencimento, CP.NOME Descricao, ")
               .AddSelect(MostrarRazaoSocialFornecedor ? "(CASE WHEN FORN.CID = 46 AND LEN(RTRIM(ISNULL(FORN.RAZAOSOCIAL,''))) > 0 THEN FORN.RAZAOSOCIAL ELSE FORN.NOME END) AS Fornecedor, " : "FORN.NOME AS Fornecedor, ", !MostrarRazaoSocialFornecedor)
               .AddSelect("BO.NOME Bordero, CP.REMITENTE OidFornecedor, DO.CODIGO DocDeOrigem, ")
               .AddSelect("CAT.RSUPER OidSuper, ACAO.OID OidAcao, PAGTO.RTIPO OidTipoPag, CP.VALORNAMOEDA1 ValorOriginal, PAGTO.OID OidPagto, ")
               .AddSelect("(CASE WHEN ISNULL(FATO.Qtde,0) > 1 THEN 'Diversos' ELSE FATO.CODIGO END) AS DocumentoPagamento, ")
               .AddSelect("(CASE WHEN ISNULL(FATO.QtdeCC,0) > 1 THEN 'Diversos' ELSE CC.CONTA_CAIXA END) AS ContaPagamento, ")
               .AddSelect("(CASE WHEN ISNULL(FATO.QtdeCC,0) > 1 THEN 'Diversos' ELSE ISNULL(CC.BANCO,CC.CONTA_CAIXA) END) AS LocalPagamento, ")
               .AddSelect("USU.NOME Usuario, TPO.NOME TpO, TIPO.NOME TipoDocumento, ")
               .AddSelect("CP.RDESTINATARIO OidFilial");
            // FROM
            sql.AddFrom("FROM ATOFINANCEIRO_R ATO (NOLOCK) ")
               .AddFrom(" JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RATOFINANCEIRO = ATO.OID ")
               .AddFrom(" JOIN PAGAMENTO PAGTO (NOLOCK) ON PAGTO.RACAOFINANCEIRA = ACAO.OID ")
               .AddFrom(" JOIN CONTAAPAGAR_R CP (NOLOCK) ON CP.OID = ACAO.RCONTA ")
               .AddFrom(" JOIN PESSOA_R FORN (NOLOCK) ON FORN.OID = CP.REMITENTE ")
               .AddFrom(" JOIN FILIALCAD FILIAL (NOLOCK) ON FILIAL.OID = CP.RDESTINATARIO ")
               .AddFrom(" JOIN CATEGORIA CAT (NOLOCK) ON CAT.OID = PAGTO.RTIPO ")
               .AddFrom(" JOIN ITEM DO (NOLOCK) ON DO.OID = CP.RDOCDEORIGEM ")
               .AddFrom(" JOIN ITEM USU (NOLOCK) ON USU.OID = ATO.CRIADOPOR ")
               .AddFrom(" JOIN ITEM TPO (NOLOCK) ON TPO.OID = CP.RTPO ")
               .AddFrom(" LEFT JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CP.RTIPO ")
               .AddFrom(" JOIN GRUPODEBORDERO GB (NOLOCK) ON GB.OID = CP.RGRUPODEBORDERO ")
               .AddFrom(" LEFT JOIN BORDERO_R BO (NOLOCK) ON BO.OID = GB.RBORDERO AND BO.OID > 7 ")//se nao for informado o bordero, ele trará o registro com o bordero "sem bordero"
               .AddFrom(" OUTER APPLY (SELECT COUNT(1) AS Qtde, COUNT(DISTINCT F.RFONTEPAGADORA) AS QtdeCC, ")
               .AddFrom("              MAX(F.Codigo) AS Codigo, MAX(F.RFONTEPAGADORA) AS RFONTEPAGADORA")
               .AddFrom(ListaContasDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RFONTEPAGADORA", ListaContasDePagamento, sql.ParametrosSql) + " THEN 1 END) AS QtdeFiltroConta" : "", true)
               .AddFrom(ListaTiposDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RTIPO", ListaTiposDePagamento, sql.ParametrosSql) + " THEN 1 END) AS QtdeFiltroTipo" : "", true)
               .AddFrom("              FROM FATOFINANCEIRO_R F (NOLOCK) ")
               .AddFrom("              WHERE F.RATOFINANCEIRO = ATO.OID) FATO")
               .AddFrom(" LEFT JOIN CAIXACONTAAGENCIABANCO_V CC (NOLOCK) ON CC.OID = FATO.RFONTEPAGADORA");
            // WHERE
            sql.AddWhere("WHERE CP.OID > 7 ")
               .AddWhere("AND ATO.RTIPO IN ( 2372 ) ")
               .AddWhere("AND ATO.RESTORNO = 7 ");
            // Applies the shared filter conditions to the first query. Both queries must get the
            // same filters so the union is filtered consistently.
            MontarClausulaWhere(sql, false);

            #region Adiantamentos

            // The second query covers act type 23724, excludes accounts of type 23669, and joins
            // AGRUPAMENTO so the fact subquery reads the grouped item instead of the act itself.
            SqlQueryBuilder sql2 = new SqlQueryBuilder();
            // Copies the SELECT text as it stands now, before the optional columns are added.
            // Those columns are then appended to both builders separately and in the same order,
            // keeping the two column lists aligned for UNION ALL.
            sql2.AddSelect(sql.GetSelect());
            // FROM
            sql2.AddFrom("FROM ATOFINANCEIRO_R ATO (NOLOCK) ")
               .AddFrom(" JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RATOFINANCEIRO = ATO.OID ")
               .AddFrom(" JOIN PAGAMENTO PAGTO (NOLOCK) ON PAGTO.RACAOFINANCEIRA = ACAO.OID ")
               .AddFrom(" JOIN CONTAAPAGAR_R CP (NOLOCK) ON CP.OID = ACAO.RCONTA ")
               .AddFrom(" JOIN PESSOA_R FORN (NOLOCK) ON FORN.OID = CP.REMITENTE ")
               .AddFrom(" JOIN FILIALCAD FILIAL (NOLOCK) ON FILIAL.OID = CP.RDESTINATARIO ")
               .AddFrom(" JOIN CATEGORIA CAT (NOLOCK) ON CAT.OID = PAGTO.RTIPO ")
               .AddFrom(" JOIN ITEM DO (NOLOCK) ON DO.OID = CP.RDOCDEORIGEM ")
               .AddFrom(" JOIN AGRUPAMENTO AG (NOLOCK) ON AG.RGRUPO = ATO.OID AND AG.RPAPEL = 33978 ")
               .AddFrom(" JOIN ITEM USU (NOLOCK) ON USU.OID = ATO.CRIADOPOR ")
               .AddFrom(" JOIN ITEM TPO (NOLOCK) ON TPO.OID = CP.RTPO ")
               .AddFrom(" LEFT JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CP.RTIPO ")
               .AddFrom(" JOIN GRUPODEBORDERO GB (NOLOCK) ON GB.OID = CP.RGRUPODEBORDERO ")
               .AddFrom(" LEFT JOIN BORDERO_R BO (NOLOCK) ON BO.OID = GB.RBORDERO AND BO.OID > 7 ")//se nao for informado o bordero, ele trará o registro com o bordero "sem bordero"
               .AddFrom(" OUTER APPLY (SELECT COUNT(1) AS Qtde, COUNT(DISTINCT F.RFONTEPAGADORA) AS QtdeCC, ")
               .AddFrom("              MAX(F.Codigo) AS Codigo, MAX(F.RFONTEPAGADORA) AS RFONTEPAGADORA")
               .AddFrom(ListaContasDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RFONTEPAGADORA", ListaContasDePagamento, sql.ParametrosSql) + " THEN 1 END) AS QtdeFiltroConta" : "", true)
               .AddFrom(ListaTiposDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RTIPO", ListaTiposDePagamento, sql.ParametrosSql) + " THEN 1 END) AS QtdeFiltroTipo" : "", true)
               .AddFrom("              FROM FATOFINANCEIRO_R F (NOLOCK) ")
               .AddFrom("              WHERE F.RATOFINANCEIRO = AG.RITEM) FATO")
               .AddFrom(" LEFT JOIN CAIXACONTAAGENCIABANCO_V CC (NOLOCK) ON CC.OID = FATO.RFONTEPAGADORA");
            // WHERE
            sql2.AddWhere("WHERE CP.OID > 7 ")
                .AddWhere("AND ATO.RTIPO = 23724 ")
                .AddWhere("AND ATO.RESTORNO = 7 ")
                .AddWhere("AND CP.RTIPO != 23669 ");
            // Same filter set for the second query, so any FATO or GB alias used by the conditions
            // must exist in both FROM clauses.
            MontarClausulaWhere(sql2, true);

            // The column and its join are added to both queries together. Adding them to only one
            // would give the two sides of the UNION ALL different column counts.
            if (ParametroMostrarFonteReceita == "Sim")
            {
                sql.AddSelect(", FR.NOME FonteReceita", true);
                sql2.AddSelect(", FR.NOME FonteReceita", true);
                sql.AddFrom(" LEFT JOIN FONTERECEITA FR (NOLOCK) ON FR.ID = CP.TWIDFONTERECEITA ");
                sql2.AddFrom(" LEFT JOIN FONTERECEITA FR (NOLOCK) ON FR.ID = CP.TWIDFONTERECEITA ");
            }

            // The name is shown only for accounts of type 40380, matching the type required by the
            // `FornecedorAntecipado` filter in `MontarClausulaWhere`.
            if (ParametroMostrarFornecedorAntecipado == "Sim")
            {
                sql.AddSelect(", ", true)
                    .AddSelect("(CASE WHEN CP.RTIPO = 40380 THEN REP.NOME ELSE '' END) FornecedorAntecipado");
                sql2.AddSelect(", ", true)
                    .AddSelect("(CASE WHEN CP.RTIPO = 40380 THEN REP.NOME ELSE '' END) FornecedorAntecipado");
                sql.AddFrom(" LEFT JOIN PESSOA_R REP (NOLOCK) ON REP.OID = CP.RREPRESENTANTE AND REP.OID > 7 ");
                sql2.AddFrom(" LEFT JOIN PESSOA_R REP (NOLOCK) ON REP.OID = CP.RREPRESENTANTE AND REP.OID > 7 ");
            }

            #endregion

            // One ORDER BY after the union sorts the combined result using the column aliases
            // shared by both sides.
            var sqlResultado = new SqlTextBuilder();
            sqlResultado.Adicionar(SqlTextBuilder.MontarComandoSql(sql, "UNION ALL", sql2));
            sqlResultado.Adicionar(($"ORDER BY {MontarClausulaOrderBy()}"));
            // Parameters registered in each builder are copied into the final command, since each
            // builder collected its own parameters while its conditions were added.
            sqlResultado.ImportarParametros(sql);
            sqlResultado.ImportarParametros(sql2);

            return sqlResultado;
        }

        /// <summary>
        /// Adds the user's filter conditions to the given builder. The period, list and
        /// single-value filters go through `AddWhereCondicao`. The antecipated supplier, borderô
        /// option and payment filters are handled explicitly.
        /// </summary>
        private void MontarClausulaWhere(SqlQueryBuilder sql, bool adiantamentos)
        {
            sql.AddWhereCondicao("ATO.DATA", PeriodoPagamento);
            sql.AddWhereCondicao("CP.VENCIMENTO", PeriodoVencimento);
            sql.AddWhereCondicao("CP.REMITENTE", ListaEmitentes);
            sql.AddWhereCondicao("CP.RDESTINATARIO", ListaFiliais);
            sql.AddWhereCondicao("CP.RTPO", ListaTpOs);
            sql.AddWhereCondicao("CP.RTIPO", ListaTiposDeDocumento);
            sql.AddWhereCondicao("CP.TWIDFONTERECEITA", ListaFontesReceita);
            sql.AddWhereCondicao("CP.OID", DocumentoRecebimento);
            sql.AddWhereCondicao("ATO.NOME", NumeroMovimento);
            sql.AddWhereCondicao("ATO.CRIADOPOR", UsuarioDaBaixa);
            // Filtering by antecipated supplier also requires account type 40380, so accounts of
            // other types are excluded even when their representative matches.
            if (FornecedorAntecipado.FiltroPreenchido())
            {
                sql.AddWhereAnd("(CP.RREPRESENTANTE = @FornecedorAntecipado AND CP.RTIPO = 40380)")
                    .AddParametro("@FornecedorAntecipado", FornecedorAntecipado.Valor);
            }
            // `EmBordero` keeps accounts whose borderô group is above 7, and `SemBordero` keeps
            // those at 7 or below. `Ambos` adds no condition.
            if (ContidoBordero == OpcoesContidoBordero.EmBordero)
            {
                sql.AddWhereAnd("CP.RGRUPODEBORDERO > 7");
            }
            else if (ContidoBordero == OpcoesContidoBordero.SemBordero)
            {
                sql.AddWhereAnd("CP.RGRUPODEBORDERO <= 7");
            }
            // Filters by the borderô referenced by the account's borderô group, independently of
            // the `ContidoBordero` option.
            sql.AddWhereCondicao("GB.RBORDERO", ListaBorderos);
            // `QtdeFiltroConta` exists only when the OUTER APPLY added it under this same
            // `FiltroPreenchido` test. Keeping the row means at least one of the act's facts has a
            // listed paying source.
            if (ListaContasDePagamento.FiltroPreenchido())
            {
                sql.AddWhereAnd("FATO.QtdeFiltroConta > 0");
            }
            // Same pairing for `QtdeFiltroTipo`: at least one fact of the act must have one of the
            // chosen payment types.
            if (ListaTiposDePagamento.FiltroPreenchido())
            {
                sql.AddWhereAnd("FATO.QtdeFiltroTipo > 0");
            }
        }

        /// <summary>
        /// Returns the ORDER BY column list for the union. Every branch ends with `OidAcao,
        /// OidPagto`, which `_Carregar` needs to find each action's rows together.
        /// </summary>
        private string MontarClausulaOrderBy()
        {
            var ordem = "";

            // Emitente order sorts by supplier name, then supplier OID to separate equal names,
            // then due date and account code.
            if (OrdemRelatorio == (int)OrdenacaoRelatorioAnaliticoBaixasCP.Emitente)
            {
                ordem = "Fornecedor, OidFornecedor, Vencimento, Codigo";
            }
            else if (OrdemRelatorio == (int)OrdenacaoRelatorioAnaliticoBaixasCP.Vencimento)
            {
                ordem = "Vencimento, Fornecedor, OidFornecedor, Codigo";
            }
            else
            {
                // Any other value falls back to the same list as `Emitente`.
                ordem = "Fornecedor, OidFornecedor, Vencimento, Codigo";
            }
            // The action and payment keys come last so that rows of one action stay adjacent and
            // keep a stable order within it.
            ordem += ", OidAcao, OidPagto";
            return ordem;
        }

        /// <summary>
        /// Reads a company parameter by its internal name for `ParametrosImutaveis.OidEmpresa` and
        /// returns its `Valor` from the successful result.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            var paramInput = new ObterParametroInput()
            {
                NomeInterno = nomeInterno,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            return new ObterParametros().Executar(paramInput, dbContext, true).RBang().Valor;
        }
        #endregion

        /// <summary>
        /// The ordering options offered to the user are the members of
        /// `OrdenacaoRelatorioAnaliticoBaixasCP`.
        /// </summary>
        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioAnaliticoBaixasCP>();
        }

        /// <summary>
        /// Exposes one selectable filter, `ContidoBordero`, whose options come from the members of
        /// `OpcoesContidoBordero`.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            var opcoes = new List<OpcoesFiltroDatasetOutput>
            {
                new OpcoesFiltroDatasetOutput()
                {
                    NomeFiltro = "ContidoBordero",
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesContidoBordero>()
                }
            };

            return opcoes;
        }
    }
}
