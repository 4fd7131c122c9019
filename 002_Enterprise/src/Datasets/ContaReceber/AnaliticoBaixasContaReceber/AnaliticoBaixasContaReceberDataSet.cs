/*
 * Builds a receivables settlement report: it reads the payment rows of financial acts and folds
 * them into one report line per financial action. Raw input arrives as a
 * FiltrosAnaliticoBaixasContaReceber object. _ExecutarValidacoes checks it, _InicializaFiltros
 * wraps it into the filter properties and _InicializaParametros turns those into display strings.
 * _Carregar then runs a UNION ALL of two selects that share their WHERE logic through
 * MontarClausulaWhere and are sorted by MontarClausulaOrderBy. It reads the rows in that order,
 * starts a record whenever OidAcao changes and adds each row's Valor to one amount bucket. The
 * filter properties and ParametroMostrarFonteReceita are state shared by the query builder and the
 * loader, so both must be filled before _Carregar runs.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Enterprise.Datasets.ContaReceber
{
    [Relatorio("R0047")]
    public class AnaliticoBaixasContaReceberDataSet : Dataset<AnaliticoBaixasContaReceberDataSet>
    {
        #region Filtros Dataset

        /// <summary>
        /// Passes the context, raw filters and fixed parameters to the base Dataset, then sets the
        /// menu access code and JSON serialization for this report.
        /// </summary>
        public AnaliticoBaixasContaReceberDataSet(EnterpriseDBContext dbContext,
                                          FiltrosAnaliticoBaixasContaReceber filtros,
                                          ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "32";
            SerializarFormato = FormatoSerializacao.Json;
        }

        /// <summary>
        /// Leaves the context, filters and every property unset; nothing here can build a query
        /// until the filter and parameter steps fill them.
        /// </summary>
        public AnaliticoBaixasContaReceberDataSet() { }

        //Filtros para consulta
        public FiltroIn<int[]> ListaFiliais { get; set; }
        /// <summary>
        /// The filter properties below are built from the raw filter object in _InicializaFiltros.
        /// MontarClausulaWhere and the select builders read them to shape the SQL, and
        /// _InicializaParametros reads them to produce display text.
        /// </summary>
        public FiltroIn<int[]> ListaContasDeRecebimento { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<int[]> ListaTpOs { get; set; }
        public FiltroIn<int[]> ListaVendedores { get; set; }
        public FiltroPeriodo PeriodoVencimento { get; set; }
        public FiltroPeriodo PeriodoRecebimento { get; set; }
        public FiltroPeriodo PeriodoProcessamento { get; set; }
        public FiltroOID LocalPortador { get; set; }
        public FiltroOID TipoDeCobranca { get; set; }  
        public FiltroIn<int[]> ListaTiposDeDocumento { get; set; }
        public FiltroIn<int[]> ListaTiposDePagamento { get; set; }
        public FiltroIgual<string> NumeroMovimento { get; set; }         
        /// <summary>
        /// Holds the chosen protest situation. MontarClausulaWhere expands it into the list of
        /// CR.SITUACAOPROTESTO codes to match.
        /// </summary>
        public OpcoesSituacaoProtesto SituacaoProtesto { get; set; }
        public bool MostrarDiasEmAtraso { get; set; }
        public bool SomenteComJurosEspecial { get; set; }
        public bool MovimentosDevolucao { get; set; }
        public FiltroOID ClienteAssociado { get; set; }
        public FiltroOID UsuarioDaBaixa { get; set; }
        public FiltroIn<int[]> ListaFontesReceita { get; set; }
        /// <summary>
        /// Holds a value from 1 to 5 after _InicializaFiltros, which maps 0 or less to Cliente.
        /// MontarClausulaOrderBy switches on it.
        /// </summary>
        public int OrdemRelatorio { get; set; }

        private string FormatoDeSaida { get; set; }

        /// <summary>
        /// The [Parametro] strings are display text built in _InicializaParametros from the filter
        /// properties above.
        /// </summary>
        [Parametro]
        public string ParametroListaFiliais { get; set; }
        [Parametro]
        public string ParametroListaVendedores { get; set; }
        [Parametro]
        public string ParametroListaClientes { get; set; }
        [Parametro]
        public string ParametroListaTpOs { get; set; }
        [Parametro]
        public string ParametroPeriodoVencimento { get; set; }
        [Parametro]
        public string ParametroPeriodoRecebimento { get; set; }
        [Parametro]
        public string ParametroPeriodoProcessamento { get; set; }
        [Parametro]
        public string ParametroLocalPortador { get; set; }
        [Parametro]
        public string ParametroSituacaoProtesto { get; set; }
        [Parametro]
        public string ParametroTipoDeCobranca { get; set; }
        [Parametro]
        public string ParametroListaTiposDeDocumento { get; set; }
        [Parametro]
        public string ParametroListaTiposDePagamento { get; set; }
        [Parametro]
        public string ParametroListaContasDeRecebimento { get; set; }
        [Parametro]
        public string ParametroMostrarDiasEmAtraso { get; set; }
        [Parametro]
        public string ParametroSomenteComJurosEspecial { get; set; }
        [Parametro]
        public string ParametroMovimentosDevolucao { get; set; }
        [Parametro]
        public string ParametroUsuarioDaBaixa { get; set; }
        [Parametro]
        public string ParametroNumeroMovimento { get; set; }

        [Parametro]
        public string ParametroClienteAssociado { get; set; }

        [Parametro]
        public string ParametroListaFontesReceita { get; set; }

        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }

        /// <summary>
        /// Does more than display: MontarSelectRelatorio adds the FonteReceita column and join only
        /// when this equals "Sim", and _Carregar reads that column under the same test. Both
        /// selects must see the same value for the union to stay aligned.
        /// </summary>
        [Parametro]
        public string ParametroMostrarFonteReceita { get; set; }

        /// <summary>
        /// Runs every check in one pipeline over the raw filters. When any check fails, it returns
        /// false and builds an E000A error carrying the pipeline's message.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            var filtros = (FiltrosAnaliticoBaixasContaReceber)Filtros;

            // A null ListaFiliais makes "?.Length > 0" compare null with 0, which is false, so a
            // missing list fails exactly like an empty one. OrdemRelatorio 0 is accepted and later
            // defaults to Cliente. A value such as 6 fails Enum.IsDefined and yields "Ordem do
            // relatório é inválida [6]!".
            var validacoes = new PipelineValidacoes<FiltrosAnaliticoBaixasContaReceber>(filtros)
                .Adicionar(p => p is not null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.ListaFiliais?.Length > 0, "Nenhuma filial foi informada.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaFiliais), $"ListaFiliais possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaVendedores), $"ListaVendedores possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTpOs), $"ListaTpOs possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDeDocumento), $"ListaTiposDeDocumento possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaTiposDePagamento), $"ListaTiposDePagamento possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaClientes), $"ListaClientes possui OID inválido.")
                .Adicionar(p => Validadores.ValidarOIDs(p.ListaContasDeRecebimento), "ListaContasDeRecebimento possui OID inválido.")
                .Adicionar(p => Validadores.ValidarIDs(p.ListaFontesReceita), "ListaFontesReceita possui ID inválido.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.RecebimentoInicial, p.RecebimentoFinal), "Emissão Inicial não pode ser maior que Emissão Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.VencimentoInicial, p.VencimentoFinal), "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Adicionar(p => Validadores.ValidarPeriodo(p.DataProcessamentoInicial, p.DataProcessamentoFinal), "Data de Processamento Inicial não pode ser maior que data de Processamento Final.")
                .Adicionar(p => p.OrdemRelatorio == 0 || Enum.IsDefined(typeof(OrdenacaoRelatorioAnaliticoBaixasCR), p.OrdemRelatorio), $"Ordem do relatório é inválida [{filtros.OrdemRelatorio}]!")

                .Executar();

            if (!validacoes.DadosValidos)
            {
                // The pipeline's combined message is passed under the "%mensagem" key to the text
                // lookup for code E000A.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        { "%mensagem", validacoes.Mensagem }
                    })
                };
            }

            return validacoes.DadosValidos;
        }

        /// <summary>
        /// Converts the raw filter object into the typed filters that the query and parameter steps
        /// use. It must run before _InicializaParametros, which dereferences every filter built
        /// here.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosAnaliticoBaixasContaReceber)Filtros;

            //Filtros com intervalo
            ListaFiliais = new FiltroIn<int[]>(filtros.ListaFiliais, dbContext);
            ListaVendedores = new FiltroIn<int[]>(filtros.ListaVendedores, dbContext);
            ListaClientes = new FiltroIn<int[]>(filtros.ListaClientes, dbContext);
            ListaTpOs = new FiltroIn<int[]>(filtros.ListaTpOs, dbContext);
            PeriodoVencimento = new FiltroPeriodo(filtros.VencimentoInicial, filtros.VencimentoFinal);
            PeriodoRecebimento = new FiltroPeriodo(filtros.RecebimentoInicial, filtros.RecebimentoFinal);
            PeriodoProcessamento = new FiltroPeriodo(filtros.DataProcessamentoInicial, filtros.DataProcessamentoFinal);
            LocalPortador = new FiltroOID(filtros.LocalPortador);
            UsuarioDaBaixa = new FiltroOID(filtros.UsuarioDaBaixa);
            // Only a positive movement number becomes a value; zero or a negative number is turned
            // into an empty string.
            NumeroMovimento = new FiltroIgual<string>(filtros.NumeroMovimento > 0 ? filtros.NumeroMovimento.ToString() : "");
            // When the raw situation is null or GetEnumFromID returns null, the situation falls
            // back to NaoSeAplica. That value hits the default branch in MontarClausulaWhere and
            // yields an empty code array.
            SituacaoProtesto = ((int?)filtros.SituacaoProtesto).GetEnumFromID<OpcoesSituacaoProtesto>() ?? OpcoesSituacaoProtesto.NaoSeAplica;
            TipoDeCobranca = new FiltroOID(filtros.TipoDeCobranca);
            ListaTiposDeDocumento = new FiltroIn<int[]>(filtros.ListaTiposDeDocumento, dbContext);
            ListaTiposDePagamento = new FiltroIn<int[]>(filtros.ListaTiposDePagamento, dbContext);
            ListaContasDeRecebimento = new FiltroIn<int[]>(filtros.ListaContasDeRecebimento, dbContext);
            // Only an exact "S" turns a flag on. Null, "s" or "N" all leave it false.
            MostrarDiasEmAtraso = filtros.MostrarDiasEmAtraso == "S";        
            SomenteComJurosEspecial = filtros.SomenteComJurosEspecial == "S";
            MovimentosDevolucao = filtros.MovimentosDevolucao == "S";
            ListaFontesReceita = new FiltroIn<int[]>(filtros.ListaFontesReceita, dbContext);
            ClienteAssociado = new FiltroOID(filtros.ClienteAssociado);
            // Example: OrdemRelatorio 0 becomes 1 (Cliente) and 4 stays 4. This is why
            // MontarClausulaOrderBy sees a value from 1 to 5 whenever validation has passed.
            OrdemRelatorio = filtros.OrdemRelatorio > 0 ? filtros.OrdemRelatorio : (int)OrdenacaoRelatorioAnaliticoBaixasCR.Cliente;

            //Formato de saída
            FormatoDeSaida = filtros.FormatoSaidaSelecionado?.Nome;

            #region Filliais
            // When no branch was chosen, the filter is filled with every branch the current user
            // is authorized for.
            if (!ListaFiliais.FiltroPreenchido())
            {
                var filiais = new Enterprise.UseCases.Filial.ListarFiliaisAutorizadasPorUsuario();
                ListaFiliais.Valor = filiais.Executar(ParametrosImutaveis.OidUsuario, dbContext).RBang().Filiais.Select(x => x.Oid).ToArray();
                if (ListaFiliais.Valor.Length == 0)
                {
                    // A user with no authorized branch gets the single value 0, so ListaFiliais
                    // never reaches the WHERE clause empty.
                    ListaFiliais.Valor = new int[1] { 0 };
                }
            }
            #endregion
        }

        /// <summary>
        /// Produces the readable [Parametro] strings from the typed filters, looking names up
        /// through dbContext. It also sets ParametroMostrarFonteReceita, which the query and the
        /// loader depend on.
        /// </summary>
        protected override void _InicializaParametros()
        {
            //Preencher filtros de parâmetros
            #region Lista
            ParametroListaFiliais = _MontarParametroString(MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false), "Não");
            // Each list filter is resolved to its names, then passed to _MontarParametroString
            // with "Não" as its second argument.
            ParametroListaVendedores = _MontarParametroString(MontarListaFiltro.NomesVendedores(dbContext, ListaVendedores), "Não");
            ParametroListaClientes = _MontarParametroString(MontarListaFiltro.NomesPessoas(dbContext, ListaClientes), "Não");
            ParametroListaTpOs = _MontarParametroString(MontarListaFiltro.NomesTpOs(dbContext, ListaTpOs), "Não");
            ParametroListaContasDeRecebimento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaContasDeRecebimento), "Não");
            ParametroListaTiposDeDocumento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDeDocumento), "Não");
            ParametroListaTiposDePagamento = _MontarParametroString(MontarListaFiltro.NomesTabelaItem(dbContext, ListaTiposDePagamento), "Não");
            #endregion

            //Parâmetros com condição Inicial e Final
            ParametroPeriodoRecebimento = _MontarParametroPeriodo(PeriodoRecebimento);
            // Each date range is formatted from its FiltroPeriodo start and end.
            ParametroPeriodoVencimento = _MontarParametroPeriodo(PeriodoVencimento);
            ParametroPeriodoProcessamento = _MontarParametroPeriodo(PeriodoProcessamento);

            ParametroMostrarDiasEmAtraso = _MontarParametroSimNao(MostrarDiasEmAtraso);
            ParametroSomenteComJurosEspecial = _MontarParametroSimNao(SomenteComJurosEspecial);
            ParametroMovimentosDevolucao = _MontarParametroSimNao(MovimentosDevolucao);

            // Parâmetros com condição de igualdade
            ParametroLocalPortador = _MontarParametroString(LocalPortador.ObterNome(dbContext), "Não");
            // Single-OID filters show the name that ObterNome looks up for the selected item.
            ParametroTipoDeCobranca = _MontarParametroString(TipoDeCobranca.ObterNome(dbContext), "Não");
            ParametroUsuarioDaBaixa = _MontarParametroString(UsuarioDaBaixa.ObterNome(dbContext), "Não");
            ParametroClienteAssociado = _MontarParametroString(ClienteAssociado.ObterNome(dbContext), "Não");

            ParametroNumeroMovimento = _MontarParametroString(NumeroMovimento.FiltroPreenchido() ? NumeroMovimento.Valor.ToString() : "", "Não");

            //Status/Situação do Documento
            ParametroSituacaoProtesto = _MontarParametroEnum(SituacaoProtesto, OpcoesSituacaoProtesto.NaoSeAplica);

            // OrdemRelatorio is resolved to its OrdenacaoRelatorioAnaliticoBaixasCR entry for
            // display, with no fallback value given.
            ParametroOrdemRelatorio = _MontarParametroEnum<OrdenacaoRelatorioAnaliticoBaixasCR>(OrdemRelatorio, null);
            ParametroListaFontesReceita = _MontarParametroString(MontarListaFiltro.NomesFontesReceita(dbContext, ListaFontesReceita), "Não");

            // The result of running "SELECT 1" against FONTERECEITA becomes a Sim/Não flag. That
            // flag later decides whether the revenue source column is queried and read.
            ParametroMostrarFonteReceita = _MontarParametroSimNao(
                ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM FONTERECEITA (NOLOCK)", dbContext, null));
        }

        /// <summary>
        /// Streams the report rows and merges consecutive rows that share OidAcao into one
        /// ObjetoFinalAnaliticoBaixasContaReceber. It relies on the ORDER BY keeping each action's
        /// rows adjacent.
        /// </summary>
        public override ResultadoOperacao<AnaliticoBaixasContaReceberDataSet> _Carregar()
        {
            var sql = MontarSelectRelatorio();

            // The reader stays open for the whole loop; the using declaration releases it at the
            // end of the method.
            using var dr = sql.BuscarDadosDataReaderMU(dbContext);

            // A single CalcularDiasAtraso instance is reused for every record that needs a
            // days-late value.
            var calculoDiasAtraso = new UseCases.Financeiro.CalcularDiasAtraso();
            // Tracks the OidAcao of the record being filled. Starting at 0 makes the first row
            // open a record, as long as its OidAcao is not 0.
            int oidPaiAtual = 0;
            var dadosRelatorio = new List<ObjetoFinalAnaliticoBaixasContaReceber>();

            while (dr.Read())
            {
                // OidAcao is the grouping key; each distinct action becomes one report line.
                var oidPai = dr.GetValue<int>("OidAcao");
                var oidCodigo = dr.GetValue<int>("Oid");
                var oidTipoPag = dr.GetValue<int>("OidTipoPag");
                // OidSuper is the parent of the payment type's category. It drives the discount,
                // charge and fee buckets below.
                var oidSuper = dr.GetValue<int>("OidSuper");

                ObjetoFinalAnaliticoBaixasContaReceber registro;

                // A new action value means the previous group is complete. The descriptive columns
                // are taken from the first row of the new group, and later rows of the same action
                // only add amounts.
                if (oidPaiAtual != oidPai)
                {
                    // FonteReceita is read only when the column was added to the select. Otherwise
                    // the empty string stands in without touching the reader.
                    registro = new ObjetoFinalAnaliticoBaixasContaReceber
                    {
                        Cliente = dr.GetString("Cliente"),
                        Filial = dr.GetString("Filial"),
                        CodigoFilial = dr.GetString("CodigoFilial"),
                        LocalRecebimento = dr.GetString("LocalRecebimento"),
                        DocDeOrigem = dr.GetString("DocDeOrigem"),
                        NumeroInterno = dr.GetString("NumeroInterno"),
                        Recebimento = dr.GetValue<DateTime>("Recebimento"),
                        Vencimento = dr.GetNullableValue<DateTime>("Vencimento"),
                        Processamento = dr.GetValue<DateTime>("Processamento"),
                        ValorOriginal = dr.GetValue<decimal>("ValorOriginal"),
                        ValorJurosEspecial = dr.GetValue<decimal>("JurosEspecial"),
                        TpO = dr.GetString("TpO"),
                        TipoDeDocumento = dr.GetString("TipoDocumento"),
                        NumeroCotacaoPedido = dr.GetString("NumeroCotacaoPedido"),
                        TipoDeCobranca = dr.GetString("TipoCobranca"),
                        NumeroMovimento = dr.GetString("NumeroMovimento"),
                        FonteReceita = ParametroMostrarFonteReceita == "Sim" ? dr.GetString("FonteReceita") : "",
                        ContaRecebimento = dr.GetString("ContaRecebimento"),
                        DocumentoRecebimento = dr.GetString("DocumentoRecebimento"),
                        Oid = oidCodigo,
                        OidAto = dr.GetValue<int>("OidAto"),
                        OidCliente = dr.GetValue<int>("OidCliente"),
                        Codigo = dr.GetString("Codigo"),
                        Serie = dr.GetString("Serie")
                    };

                    // Acts of type 2721 only reach the result when MovimentosDevolucao added that
                    // type to the IN list. For those acts, the receipt document is shown as
                    // "Devolução" instead of the fact code.
                    if (dr.GetValue<int>("OidTipoAto") == 2721)
                    {
                        registro.DocumentoRecebimento = "Devolução";
                    }

                    // Days late are computed once per record, from its due date, receipt date and
                    // branch. A record with no due date keeps the default DiasAtraso.
                    if (MostrarDiasEmAtraso)
                    {
                        if (registro.Vencimento.HasValue)
                        {
                            var filialOid = dr.GetValue<int>("OidFilial");
                            var input = new UseCases.Financeiro.CalcularDiasAtrasoInput
                            {
                                Vencimento = registro.Vencimento.Value,
                                Pagamento = registro.Recebimento,
                                FilialOid = filialOid
                            };

                            var output = calculoDiasAtraso.Executar(input, dbContext).RBang();
                            registro.DiasAtraso = output.Dias;
                        }
                    }

                    dadosRelatorio.Add(registro);
                    oidPaiAtual = oidPai;
                }
                else
                {
                    // Rows of the same action reuse the last record added, which is the one opened
                    // by that action's first row.
                    registro = dadosRelatorio[dadosRelatorio.Count-1];
                }

                // Only the first matching branch adds the row's Valor. Payment type checks come
                // before category parent checks, so a 2976 row counts as principal whatever its
                // parent is. A row matching no branch adds nothing. Example: an action with rows
                // (2976, 100), (parent DESCONTO, 5) and (parent ENCARGO, 2) ends with principal
                // 100, discounts 5 and charges 2.
                if (oidTipoPag.IsIn(2976, 2977))
                {
                    registro.ValorPrincipal += dr.GetValue<decimal>("Valor");
                }
                else if (oidTipoPag == Oid.Categoria.CUSTAS_CARTORIO)
                {
                    registro.ValorCustasCartorio += dr.GetValue<decimal>("Valor");
                }
                else if (oidSuper == Oid.Categoria.DESCONTO)
                {
                    registro.ValorDescontos += dr.GetValue<decimal>("Valor");
                }
                else if (oidSuper == Oid.Categoria.ENCARGO)
                {
                    registro.ValorEncargos += dr.GetValue<decimal>("Valor");
                }
                else if (oidSuper == Oid.Categoria.TARIFA)
                {
                    registro.ValorTarifas += dr.GetValue<decimal>("Valor");
                }
            }

            dr.Dispose();

            // The collected records become the dataset's data. When no row matches, this is an
            // empty list.
            Dados = dadosRelatorio;

            return ResultadoOperacao<AnaliticoBaixasContaReceberDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Builds two selects that return the same column list and joins them with UNION ALL under
        /// one ORDER BY. The first covers acts of types 2718 and 23744, plus 2721 when requested,
        /// with facts read directly from the act. The second covers only 23744 acts, with facts
        /// taken from the items grouped under the act.
        /// </summary>
        private SqlTextBuilder MontarSelectRelatorio()
        {
            #region Select de Atos com Adiantamento a Titulo de Quitacao Total

            var sqlSelectTitulosSemVnc = new SqlQueryBuilder();

            // The aliases defined here are the names that _Carregar reads and
            // MontarClausulaOrderBy sorts on, so renaming one means changing those places too.
            sqlSelectTitulosSemVnc.AddSelect("SELECT ATO.OID OidAto, CR.OID Oid, ATO.NOME NumeroMovimento, ATO.DATA Recebimento, ")
                                    .AddSelect("CR.CODIGO Codigo, CR.Serie, PAGTO.VALOR Valor, ATO.RTIPO OidTipoAto, FILIAL.FILIAL CodigoFilial, ")
                                    .AddSelect("FILIAL.NOME Filial, CLI.NOME Cliente, CR.VENCIMENTO Vencimento, ATO.CRIADOEM Processamento, ")
                                    .AddSelect("CR.CODIGOINTERNO NumeroInterno, CR.RDESTINATARIO OidCliente, ")
                                    .AddSelect("CAT.RSUPER OidSuper, ACAO.OID OidAcao, PAGTO.RTIPO OidTipoPag, CR.VALORNAMOEDA1 ValorOriginal, PAGTO.OID OidPagto, ")
                                    .AddSelect("DO.CODIGO DocDeOrigem, CR.NUMEROCOTACAOPEDIDO NumeroCotacaoPedido, ")
                                    .AddSelect("(CASE WHEN ISNULL(FATO.Qtde,0) > 1 THEN 'Diversos' ELSE FATO.CODIGO END) AS DocumentoRecebimento, ")
                                    .AddSelect("(CASE WHEN ISNULL(FATO.QtdeCC,0) > 1 THEN 'Diversos' ELSE CC.CONTA_CAIXA END) AS ContaRecebimento, ")
                                    .AddSelect("(CASE WHEN ISNULL(FATO.QtdeCC,0) > 1 THEN 'Diversos' ELSE ISNULL(CC.BANCO,CC.CONTA_CAIXA) END) AS LocalRecebimento, ")
                                    .AddSelect("USU.NOME Usuario, TPO.NOME TpO, TIPO.NOME TipoDocumento, COBRA.NOME TipoCobranca, ")
                                    .AddSelect("CR.REMITENTE OidFilial, CAST(ADITIVO.NVALOR AS DECIMAL(18,2)) JurosEspecial");

            // The OUTER APPLY summarizes the act's financial facts. Qtde counts them and QtdeCC
            // counts distinct paying sources. When either count exceeds 1, the receipt document,
            // account or location shows "Diversos". Otherwise the MAX values pick out the only
            // fact. When account or payment type lists are set, extra counts of matching facts are
            // added. MontarClausulaWhere then requires those counts to be above zero, so an act is
            // kept if at least one of its facts matches.
            sqlSelectTitulosSemVnc.AddFrom("FROM ATOFINANCEIRO_R ATO (NOLOCK) ")
                                  .AddFrom(" JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RATOFINANCEIRO = ATO.OID ")
                                  .AddFrom(" JOIN PAGAMENTO PAGTO (NOLOCK) ON PAGTO.RACAOFINANCEIRA = ACAO.OID ")
                                  .AddFrom(" JOIN CONTAARECEBER_R CR (NOLOCK) ON CR.OID = ACAO.RCONTA ")
                                  .AddFrom(" JOIN PESSOA_R CLI (NOLOCK) ON CLI.OID = CR.RDESTINATARIO ")
                                  .AddFrom(" JOIN FILIALCAD FILIAL (NOLOCK) ON FILIAL.OID = CR.REMITENTE ")
                                  .AddFrom(" JOIN CATEGORIA CAT (NOLOCK) ON CAT.OID = PAGTO.RTIPO ")
                                  .AddFrom(" JOIN ITEM DO (NOLOCK) ON DO.OID = CR.RDOCDEORIGEM ")
                                  .AddFrom(" JOIN ITEM USU (NOLOCK) ON USU.OID = ATO.CRIADOPOR ")
                                  .AddFrom(" JOIN ITEM TPO (NOLOCK) ON TPO.OID = CR.RTPO ")
                                  .AddFrom(" LEFT JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CR.RTIPO ")
                                  .AddFrom(" LEFT JOIN ADITIVO (NOLOCK) ON ADITIVO.RITEM = CR.OID AND ADITIVO.RDEFINICAO = 37370 ")
                                  .AddFrom(" LEFT JOIN ITEM COBRA (NOLOCK) ON COBRA.OID = CR.RTIPODECOBRANCA AND COBRA.OID > 7 ")
                                  .AddFrom(" OUTER APPLY (SELECT COUNT(1) AS Qtde, COUNT(DISTINCT F.RFONTEPAGADORA) AS QtdeCC, ")
                                  .AddFrom("              MAX(F.Codigo) AS Codigo, MAX(F.RFONTEPAGADORA) AS RFONTEPAGADORA")
                                  .AddFrom(ListaContasDeRecebimento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RFONTEPAGADORA", ListaContasDeRecebimento, sqlSelectTitulosSemVnc.ParametrosSql) + " THEN 1 END) AS QtdeFiltroConta" : "" , true)
                                  .AddFrom(ListaTiposDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RTIPO", ListaTiposDePagamento, sqlSelectTitulosSemVnc.ParametrosSql) + " THEN 1 END) AS QtdeFiltroTipo" : "" , true)
                                  .AddFrom("              FROM FATOFINANCEIRO_R F (NOLOCK) ")
                                  .AddFrom("              WHERE F.RATOFINANCEIRO = ATO.OID) FATO") 
                                  .AddFrom(" LEFT JOIN CAIXACONTAAGENCIABANCO_V CC (NOLOCK) ON CC.OID = FATO.RFONTEPAGADORA");

            sqlSelectTitulosSemVnc.AddWhere("WHERE CR.OID > 7 ") //exceto os novos registros na criaçao de uma empresa/filial
                                  .AddWhere("AND ATO.RTIPO IN ( 2718, 23744" + (MovimentosDevolucao ? ", 2721" : "") + " ) ")
                                  .AddWhere("AND ATO.RESTORNO = 7 ");

            // The date, client, branch and other filters are appended after the fixed conditions
            // above.
            MontarClausulaWhere(sqlSelectTitulosSemVnc, false);

            #endregion

            #region Select de Atos com Recebimento Parcial， Recebimento ，Diferença Em Recebimento

            var sqlSelectTitulosComVnc = new SqlQueryBuilder();

            // Copies the select list before the optional FonteReceita column is appended. That is
            // why the column is added to each builder separately further down.
            sqlSelectTitulosComVnc.AddSelect(sqlSelectTitulosSemVnc.GetSelect());

            // Differs from the first select in three ways. It joins AGRUPAMENTO with RPAPEL 33978,
            // and the OUTER APPLY reads facts from AG.RITEM rather than from the act itself. TIPO
            // is also an inner join here, so a receivable without a type is dropped from this
            // half.
            sqlSelectTitulosComVnc.AddFrom("FROM ATOFINANCEIRO_R ATO (NOLOCK) ")
                                  .AddFrom(" JOIN ACAOFINANCEIRA ACAO (NOLOCK) ON ACAO.RATOFINANCEIRO = ATO.OID ")
                                  .AddFrom(" JOIN PAGAMENTO PAGTO (NOLOCK) ON PAGTO.RACAOFINANCEIRA = ACAO.OID ")
                                  .AddFrom(" JOIN CONTAARECEBER_R CR (NOLOCK) ON CR.OID = ACAO.RCONTA ")
                                  .AddFrom(" JOIN PESSOA_R CLI (NOLOCK) ON CLI.OID = CR.RDESTINATARIO ")
                                  .AddFrom(" JOIN FILIALCAD FILIAL (NOLOCK) ON FILIAL.OID = CR.REMITENTE ")
                                  .AddFrom(" JOIN CATEGORIA CAT (NOLOCK) ON CAT.OID = PAGTO.RTIPO ")
                                  .AddFrom(" JOIN ITEM DO (NOLOCK) ON DO.OID = CR.RDOCDEORIGEM ")
                                  .AddFrom(" JOIN AGRUPAMENTO AG (NOLOCK) ON AG.RGRUPO = ATO.OID AND AG.RPAPEL = 33978 ")
                                  .AddFrom(" JOIN ITEM USU (NOLOCK) ON USU.OID = ATO.CRIADOPOR ")
                                  .AddFrom(" JOIN ITEM TPO (NOLOCK) ON TPO.OID = CR.RTPO ")
                                  .AddFrom(" JOIN ITEM TIPO (NOLOCK) ON TIPO.OID = CR.RTIPO ")
                                  .AddFrom(" LEFT JOIN ADITIVO (NOLOCK) ON ADITIVO.RITEM = CR.OID AND ADITIVO.RDEFINICAO = 37370 ")
                                  .AddFrom(" LEFT JOIN ITEM COBRA (NOLOCK) ON COBRA.OID = RTIPODECOBRANCA AND COBRA.OID > 7 ")
                                  .AddFrom(" OUTER APPLY (SELECT COUNT(1) AS Qtde, COUNT(DISTINCT F.RFONTEPAGADORA) AS QtdeCC, ")
                                  .AddFrom("              MAX(F.Codigo) AS Codigo, MAX(F.RFONTEPAGADORA) AS RFONTEPAGADORA")
                                  .AddFrom(ListaContasDeRecebimento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RFONTEPAGADORA", ListaContasDeRecebimento, sqlSelectTitulosSemVnc.ParametrosSql) + " THEN 1 END) AS QtdeFiltroConta" : "", true)
                                  .AddFrom(ListaTiposDePagamento.FiltroPreenchido() ? ", COUNT(CASE WHEN " + SqlHelper.ToSqlWhere("F.RTIPO", ListaTiposDePagamento, sqlSelectTitulosSemVnc.ParametrosSql) + " THEN 1 END) AS QtdeFiltroTipo" : "", true)
                                  .AddFrom("              FROM FATOFINANCEIRO_R F (NOLOCK) ")
                                  .AddFrom("              WHERE F.RATOFINANCEIRO = AG.RITEM) FATO")
                                  .AddFrom(" LEFT JOIN CAIXACONTAAGENCIABANCO_V CC (NOLOCK) ON CC.OID = FATO.RFONTEPAGADORA");

            sqlSelectTitulosComVnc.AddWhere("WHERE CR.OID > 7 ") //exceto os novos registros na criaçao de uma empresa/filial
                                  .AddWhere("AND ATO.RTIPO = 23744 ")
                                  .AddWhere("AND ATO.RESTORNO = 7 ")
                                  .AddWhere("AND CR.RTIPO != 23669 "); //Para evitar duplicidade, pois ela vem no select anterior.

            // The same WHERE builder is applied, so both halves filter identically apart from
            // their fixed conditions.
            MontarClausulaWhere(sqlSelectTitulosComVnc, true);

            #endregion

            #region Union das Queries

            // The column and join are added to both builders or to neither. UNION ALL needs both
            // halves to have the same number of columns, in the same order.
            if (ParametroMostrarFonteReceita == "Sim")
            {
                sqlSelectTitulosSemVnc.AddSelect(", FR.NOME FonteReceita", true);
                sqlSelectTitulosComVnc.AddSelect(", FR.NOME FonteReceita", true);

                sqlSelectTitulosSemVnc.AddFrom(" LEFT JOIN FONTERECEITA FR (NOLOCK) ON FR.ID = CR.TWIDFONTERECEITA ");
                sqlSelectTitulosComVnc.AddFrom(" LEFT JOIN FONTERECEITA FR (NOLOCK) ON FR.ID = CR.TWIDFONTERECEITA ");
            }

            #endregion

            var query = new SqlTextBuilder();

            // UNION ALL keeps rows found in both halves. Duplicates are handled by the CR.RTIPO
            // exclusion in the second select, not by the union.
            query.Adicionar(SqlTextBuilder.MontarComandoSql(
                sqlSelectTitulosSemVnc,
                "UNION ALL",
                sqlSelectTitulosComVnc
            ));

            // ORDER BY refers to column aliases and applies to the combined result.
            query.Adicionar($"ORDER BY {MontarClausulaOrderBy()}");
            
            // Parameters that each builder collected while its clauses were built are copied into
            // the final command, so the placeholders in both halves have values.
            query.ImportarParametros(sqlSelectTitulosSemVnc);
            query.ImportarParametros(sqlSelectTitulosComVnc);

            return query;
        }

        /// <summary>
        /// Appends the same filter conditions to either select. The optional conditions are added
        /// only when their filters are filled, and all of them are ANDed together.
        /// </summary>
        private void MontarClausulaWhere(SqlQueryBuilder sql, bool adiantamentos)
        {
            //Intervalo de datas
            sql.AddWhereCondicao("ATO.DATA", PeriodoRecebimento);
            // Each AddWhereCondicao receives a column name and the typed filter that holds the
            // value for that column.
            sql.AddWhereCondicao("CR.VENCIMENTO", PeriodoVencimento);
            sql.AddWhereCondicao("ATO.CRIADOEM", PeriodoProcessamento);

            //filtros condicionais
            if (ClienteAssociado.FiltroPreenchido() && ClienteAssociado.Valor > 7 && !ListaClientes.FiltroPreenchido())
            {
                // When only an associated client is given and its OID is above 7, receivables of
                // every client grouped under it (RPAPEL 27684) are kept.
                sql.AddWhereAnd($"CR.RDESTINATARIO IN (SELECT RITEM FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND RGRUPO = {ClienteAssociado.Valor})");
            }
            else if (ClienteAssociado.FiltroPreenchido() && ClienteAssociado.Valor > 7 && ListaClientes.FiltroPreenchido())
            {
                // When both an associated client and a client list are given, the accepted
                // recipients are the associated client's group members plus the group OIDs of the
                // listed clients. The "IN (" opened on this line is closed by the ")" at the end
                // of the third line, so edits must keep that pair.
                sql.AddWhereAnd($"CR.RDESTINATARIO IN (SELECT RITEM FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND RGRUPO = {ClienteAssociado.Valor}")
                    .AddWhere("       UNION")
                    .AddWhere("       SELECT RGRUPO FROM AGRUPAMENTO WHERE RPAPEL = 27684 AND " + ListaClientes.ToSqlWhere("RITEM") + ")");
            }
            else
            {
                // When there is no associated client, or its OID is 7 or lower, the plain client
                // list applies.
                sql.AddWhereCondicao("CR.RDESTINATARIO", ListaClientes);
            }            
            
            sql.AddWhereCondicao("CR.REMITENTE", ListaFiliais);
            sql.AddWhereCondicao("CR.RPORTADOR", LocalPortador);
            sql.AddWhereCondicao("CR.RTPO", ListaTpOs);
            sql.AddWhereCondicao("CR.RTIPO", ListaTiposDeDocumento);
            sql.AddWhereCondicao("CR.TWIDFONTERECEITA", ListaFontesReceita);
            sql.AddWhereCondicao("ATO.NOME", NumeroMovimento);

            //filtro baseado no usuario criador do ato
            sql.AddWhereCondicao("ATO.CRIADOPOR", UsuarioDaBaixa);

            //filtros que possuem lógica inline por invés de relacionamento com a query padrão - baseados em SELECTs internos.
            if (ListaContasDeRecebimento.FiltroPreenchido())
            {
                // This condition relies on QtdeFiltroConta, which the OUTER APPLY defines under
                // the same FiltroPreenchido test. Adding one without the other leaves an unknown
                // column.
                sql.AddWhereAnd("FATO.QtdeFiltroConta > 0");
            }

            if (ListaTiposDePagamento.FiltroPreenchido())
            {
                // Same pairing as above, with QtdeFiltroTipo and the payment type list.
                sql.AddWhereAnd("FATO.QtdeFiltroTipo > 0");
            }

            //Filtro por Protesto (Status/Situação do Documento)
            Func<int[]> ConverteOpcaoSituacaoProtestoParaListaInt = () =>
            {
                var retorno = new int[] { };

                switch (SituacaoProtesto)
                {
                    case OpcoesSituacaoProtesto.Todos:
                        retorno = new int[] { 1, 2, 3 };
                        break;

                    case OpcoesSituacaoProtesto.Cartorio:
                        retorno = new int[] { 1 };
                        break;

                    case OpcoesSituacaoProtesto.Protesto:
                        retorno = new int[] { 2 };
                        break;

                    case OpcoesSituacaoProtesto.Juizo:
                        retorno = new int[] { 3 };
                        break;

                    case OpcoesSituacaoProtesto.ProtestoECartorio:
                        // Example: ProtestoECartorio (enum value 10) becomes {2, 1}, so
                        // receivables in situation 2 or 1 are kept.
                        retorno = new int[] { 2, 1 };
                        break;

                    case OpcoesSituacaoProtesto.CartorioEJuizo:
                        retorno = new int[] { 1, 3 };
                        break;

                    case OpcoesSituacaoProtesto.ProtestoEJuizo:
                        retorno = new int[] { 2, 3 };
                        break;

                    default:
                        break;
                }

                return retorno;
            };

            var opcoesFiltroSelecionadasEmArray = ConverteOpcaoSituacaoProtestoParaListaInt();

            // The array is passed as is, including when it is empty for NaoSeAplica.
            sql.AddWhereCondicaoIn("CR.SITUACAOPROTESTO", opcoesFiltroSelecionadasEmArray);

            // Tipo de Cobrança
            if (TipoDeCobranca.FiltroPreenchido())
            {
                // Matches any collection type listed in DESCENDENCIA as a sub of the chosen type,
                // not only the type's own OID.
                sql.AddWhereAnd($"CR.RTIPODECOBRANCA IN (SELECT RSUB FROM DESCENDENCIA (NOLOCK) WHERE RSUPER = {TipoDeCobranca.Valor})");
            }

            //Filtro condicional pela tabela divisao da venda, esta query deve ser sempre a ultima do where, devido ao AND
            if (ListaVendedores.FiltroPreenchido())
            {
                // Keeps a receivable only when at least one DIVISAODAVENDA row for it has
                // TIPODEVENDEDOR 1 and a seller from the list.
                sql.AddWhereAnd("EXISTS(SELECT 1 FROM DIVISAODAVENDA DV WHERE DV.RDOCDEORIGEM = CR.OID AND DV.TIPODEVENDEDOR = 1" +
                                                                          " AND " + ListaVendedores.ToSqlWhere("DV.RVENDEDOR") + ")");
            }

            if (SomenteComJurosEspecial)
            {
                // A receivable with no ADITIVO row reads as 0 through ISNULL, so it is excluded
                // when this flag is set.
                sql.AddWhereAnd("ISNULL(ADITIVO.NVALOR,0) > 0");
            }
        }

        /// <summary>
        /// Cases 1 to 5 match the values of OrdenacaoRelatorioAnaliticoBaixasCR. The default case
        /// repeats the client order.
        /// </summary>
        private string MontarClausulaOrderBy()
        {
            string orderBy = "";

            switch (OrdemRelatorio)
            {
                case 1:
                    orderBy = "Cliente, OidCliente, Vencimento, Codigo";
                    break;
                case 2:
                    orderBy = "Vencimento, Cliente, OidCliente, Codigo";
                    break;
                case 3:
                    orderBy = "Recebimento, Cliente, Codigo";
                    break;
                case 4:
                    orderBy = "Filial, Cliente, OidCliente, Recebimento, Codigo";
                    break;
                case 5:
                    orderBy = "NumeroCotacaoPedido, Vencimento, Cliente, OidCliente, Recebimento, Codigo";
                    break;
                default:
                    orderBy = "Cliente, OidCliente, Vencimento, Codigo";
                    break;
            }

            // Every ordering key comes from the receivable or the act that an action belongs to,
            // so all rows of one action share them. Ending with OidAcao therefore keeps those rows
            // adjacent, which the grouping in _Carregar depends on. Example: order 3 gives
            // "Recebimento, Cliente, Codigo, OidAcao, OidPagto".
            orderBy += ", OidAcao, OidPagto";

            return orderBy;
        }

        /// <summary>
        /// Looks up a company-level parameter by its internal name for
        /// ParametrosImutaveis.OidEmpresa and returns its Valor, going through RBang on the use
        /// case result.
        /// </summary>
        protected string ObterParametroEmpresa(string nomeInterno, EnterpriseDBContext dbContext)
        {
            var obterParametroUC = new UseCases.Parametro.ObterParametros();
            var input = new UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = nomeInterno,
                OidItem = ParametrosImutaveis.OidEmpresa
            };

            return obterParametroUC.Executar(input, dbContext, true).RBang().Valor;
        }

        /// <summary>
        /// Exposes the ordering options from OrdenacaoRelatorioAnaliticoBaixasCR, so adding an
        /// entry there also requires a matching case in MontarClausulaOrderBy.
        /// </summary>
        protected override List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao()
        {
            return _ConverterEnumParaListaOrdemRelatorio<OrdenacaoRelatorioAnaliticoBaixasCR>();
        }

        /// <summary>
        /// Offers a single filter, named "SituacaoProtesto" through nameof, whose choices come from
        /// OpcoesSituacaoProtesto.
        /// </summary>
        protected override List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros()
        {
            var filtrosRelatorio = new List<OpcoesFiltroDatasetOutput>
            {
                new OpcoesFiltroDatasetOutput
                {
                    NomeFiltro = nameof(SituacaoProtesto),
                    Opcoes = _ConverterEnumParaListaOpcaoFiltro<OpcoesSituacaoProtesto>()
                }
            };
            return filtrosRelatorio;
        }

        /// <summary>
        /// Values 1 to 3 are the single situation codes that MontarClausulaWhere passes to
        /// CR.SITUACAOPROTESTO, while 10 to 13 are combinations that it expands into several codes.
        /// </summary>
        public enum OpcoesSituacaoProtesto : int
        {
            [Description("Não se aplica")]
            NaoSeAplica = 7,

            [Description("Cartório")]
            Cartorio = 1,

            [Description("Protesto")]
            Protesto = 2,

            [Description("Juízo")]
            Juizo = 3,

            [Description("Protesto e Cartório")]
            ProtestoECartorio = 10,

            [Description("Protesto e Juízo")]
            ProtestoEJuizo = 11,

            [Description("Cartório e Juízo")]
            CartorioEJuizo = 12,

            [Description("Todos")]
            Todos = 13
        }

        /// <summary>
        /// These numeric values are what OrdemRelatorio stores and what MontarClausulaOrderBy
        /// switches on.
        /// </summary>
        public enum OrdenacaoRelatorioAnaliticoBaixasCR
        {
            [Description("Cliente")]
            Cliente = 1,

            [Description("Vencimento")]
            Vencimento = 2,

            [Description("Recebimento")]
            Recebimento = 3,

            [Description("Filial + Cliente")]
            FilialMaisCliente = 4,

            [Description("Nº Pedido (Cotação)")]
            NumeroCotacaoPedido = 5
        }
        #endregion
    }
}
