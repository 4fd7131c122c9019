/*
 * Builds an ICMS summary grouped by CFOP, for either outgoing or incoming fiscal notes depending
 * on the TipoResumoIcms passed to the constructor. _InicializaFiltros wraps the raw filter values.
 * _Carregar then fetches the notes with ConsultaBase and ClausulaWhere, runs one CFO query per
 * note, and folds each CFO row into a list of ObjetoDeSaida keyed by CFOP code, which becomes
 * Dados. Branch-level and company-level settings, read through ObterParametros, decide which IPI,
 * substitution and observation values enter each total. BuscarOidFilial supplies the branch OID
 * that the branch-level lookups need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Parametro;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;

namespace Enterprise.Datasets.LivroFiscal
{
    public class ResumoDeIcmsDataSet : Dataset<ResumoDeIcmsDataSet>
    {
        /// <summary>
        /// Chooses between the outgoing tables (NFSAIDACAD/CFOSAIDCAD) and the incoming ones
        /// (NFENTRACAD/CFOENTRCAD), and decides which tax rules apply. It is set once in the
        /// constructor and read throughout the load.
        /// </summary>
        private TipoResumoIcms TipoResumoIcms;
        /// <summary>
        /// Filter wrappers rebuilt by _InicializaFiltros from FiltrosResumoDeIcms. The Equal,
        /// MaiorOuIgual and MenorOuIgual kinds give the comparison that ToSqlWhere emits in
        /// ClausulaWhere. ImprimirNotaDeServico, QuebraDeTotalPorDia and Modelo are compared by
        /// Valor rather than turned into SQL.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> ImprimirNotaDeServico { get; set; }
        public FiltroIgual<string> ImprimirIpiEmOutrosIcms { get; set; }
        public FiltroIgual<int> UltimaPaginaImpressa { get; set; }
        public FiltroIgual<string> ConsiderarValoresDeNfConsumidor { get; set; }
        public FiltroIgual<string> QuebraDeTotalPorDia { get; set; }
        public FiltroIgual<int> Modelo { get; set; }
        public FiltroIgual<string> DeduzirValorDeStDeOutrasDeIcms { get; set; }
        /// <summary>
        /// Arrival-date bounds on DTCHEG. ClausulaWhere applies them only to the Entrada summary.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataInicialChegada { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinalChegada { get; set; }

        /// <summary>
        /// Display values for the report header, filled at the start of _Carregar with "Sim"/"Não"
        /// flags or the text of the chosen filter. They reflect the filters only after a load has
        /// run.
        /// </summary>
        [Parametro]
        public string ParamCodigoFilial { get; set; }
        [Parametro]
        public string ParamDataInicial { get; set; }
        [Parametro]
        public string ParamDataFinal { get; set; }
        [Parametro]
        public string ParamImprimirNotaDeServico { get; set; }
        [Parametro]
        public string ParamImprimirIpiEmOutrosIcms { get; set; }
        [Parametro]
        public string ParamConsiderarValoresDeNfConsumidor { get; set; }
        [Parametro]
        public string ParamDeduzirValorDeStDeOutrasDeIcms { get; set; }

        /// <summary>
        /// Output columns flagged with EhSeries. _Carregar itself only assigns Dados, using
        /// ObjetoDeSaida rows whose fields carry matching names.
        /// </summary>
        [EhSeries]
        public Series<string> CodigoCfop { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> NomeCfop { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> ValorContabil { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> BaseDeCalculo { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorImposto { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorSemImposto { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> OutrosValores { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> OrdGrupo { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> Tipo { get; set; } = new Series<string>();
        [EhSeries]
        public Series<DateTime> DataEmissao { get; set; } = new Series<DateTime>();
        [EhSeries]
        public Series<decimal> Aliquota { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorIpi { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorSubstituicaoTributaria { get; set; } = new Series<decimal>();

        /// <summary>
        /// Reads the OID column of FILIALCAD where FILIAL equals the given code, wrapped by
        /// MemoizeOneArgument. Repeated calls with the same code and context tuple can reuse one
        /// result, which matters because it is called for every note and CFO row with the same
        /// CodigoFilial.Valor.
        /// </summary>
        Func<(string filial, EnterpriseDBContext dbContext), int> BuscarOidFilial = new MemoizeOneArgument<(string filial, EnterpriseDBContext dbContext), int>(input => ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.filial, input.dbContext)).Memoize();

        public ResumoDeIcmsDataSet(EnterpriseDBContext dbContext, FiltrosResumoDeIcms filtros, ParametrosImutaveis parametrosImutaveis, TipoResumoIcms tipoResumoIcms)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            // Must be stored before any load, since ConsultaBase, ClausulaWhere and the IPI/ST
            // rules all branch on it.
            TipoResumoIcms = tipoResumoIcms;
            CodigoMenuAcesso = "";
        }

        /// <summary>
        /// Performs no validation: the method always reports success with a null error, so bad
        /// filter combinations surface only when the SQL runs.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // The cast relies on the constructor having received FiltrosResumoDeIcms, as its
            // signature requires. Each raw value is wrapped so FiltroPreenchido and ToSqlWhere can
            // be used later.
            var filtros = (FiltrosResumoDeIcms)Filtros;
            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
            ImprimirNotaDeServico = new FiltroIgual<string>(filtros.ImprimirNotaDeServico);
            ImprimirIpiEmOutrosIcms = new FiltroIgual<string>(filtros.ImprimirIpiEmOutrosIcms);
            UltimaPaginaImpressa = new FiltroIgual<int>(filtros.UltimaPaginaImpressa);
            ConsiderarValoresDeNfConsumidor = new FiltroIgual<string>(filtros.ConsiderarValoresDeNfConsumidor);
            QuebraDeTotalPorDia = new FiltroIgual<string>(filtros.QuebraDeTotalPorDia);
            // Modelo is compared to 2 in _Carregar to decide whether the IPI and ST columns are
            // computed at all.
            Modelo = new FiltroIgual<int>(filtros.Modelo);
            DeduzirValorDeStDeOutrasDeIcms = new FiltroIgual<string>(filtros.DeduzirValorDeStDeOutrasDeIcms);
            DataInicialChegada = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicialChegada);
            DataFinalChegada = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinalChegada);
        }

        protected override void _InicializaParametros()
        {
        }

        public override ResultadoOperacao<ResumoDeIcmsDataSet> _Carregar()
        {
            // Header text: the branch code, or "Não" when no branch filter is set.
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
            // Keeps the first ten characters of the default DateTime string, which is the date
            // part when the culture prints the date first. Unset dates show "Não Informado".
            ParamDataInicial = DataInicial.FiltroPreenchido() ? DataInicial.Valor.ToString().Substring(0, 10) : "Não Informado";
            ParamDataFinal = DataFinal.FiltroPreenchido() ? DataFinal.Valor.ToString().Substring(0, 10) : "Não Informado";
            // These header flags show "Sim" whenever the filter has any value. The SQL branches
            // below, by contrast, test ImprimirNotaDeServico.Valor against "N".
            ParamImprimirNotaDeServico = ImprimirNotaDeServico.FiltroPreenchido() ? "Sim" : "Não";
            ParamImprimirIpiEmOutrosIcms = ImprimirIpiEmOutrosIcms.FiltroPreenchido() ? "Sim" : "Não";
            ParamConsiderarValoresDeNfConsumidor = ConsiderarValoresDeNfConsumidor.FiltroPreenchido() ? "Sim" : "Não";
            ParamDeduzirValorDeStDeOutrasDeIcms = DeduzirValorDeStDeOutrasDeIcms.FiltroPreenchido() ? "Sim" : "Não";

            // Accumulates one ObjetoDeSaida per CFOP code across all fetched notes.
            var dadosSaida = new List<ObjetoDeSaida>();
            string tpov = string.Empty;
            string tpoFiliais = string.Empty;
            var clausulaWhere = ClausulaWhere();
            // When totals break by day, ClausulaWhere already ends with ORDER BY DTEMIS, TIPONF,
            // so NUMORD is appended as a further sort key instead of opening a second ORDER BY.
            // The result is "... ORDER BY DTEMIS, TIPONF , NUMORD" in that case and "... order by
            // NUMORD" otherwise.
            var bSql = clausulaWhere.Contains("ORDER BY") ? $"{ConsultaBase()} {clausulaWhere}, NUMORD " : $"{ConsultaBase()} {clausulaWhere} order by NUMORD ";
            var log = new Logging.Log("RegistroDeInventarioDataSet.Carregar");
            // The complete note query is written to the debug log before it runs.
            log.Debug(bSql);
            // Each note row comes back as a dictionary from column name to string, so every number
            // below is parsed with Convert.ToDecimal or Convert.ToInt32.
            var itensNota = Enterprise.DB.ExecutarSQL.Dict(bSql, dbContext);
            // A comma-joined list of HIERARQUIANUMERO values, fetched once and matched by
            // substring against each note's TPO further down.
            var tpoIgnorados = ObterTpoIgnorados(dbContext);
            // When the branch's NOTA_CUPOM_INDICACAO_VALORES parameter is "S", only notes whose
            // FILIAL is found inside the quoted branch code are kept. Otherwise the empty string
            // lets every fetched note pass the FILIAL check inside the loop.
            var plNotaCupom = NotaCuponIndicacaoValores(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext)));
            if (plNotaCupom)
            {
                tpoFiliais = "'" + CodigoFilial.Valor + "'";
            }
            else
            {
                tpoFiliais = "";
            }
            foreach (var item in itensNota)
            {
                if (TipoResumoIcms != TipoResumoIcms.Saida || string.IsNullOrEmpty(tpov) || !(item["TPO"] == tpov) || !string.IsNullOrEmpty(tpoFiliais))
                {
                    // This is a substring test on the quoted code: for example, tpoFiliais "'01'"
                    // accepts FILIAL "01". An empty tpoFiliais skips the test entirely.
                    if (string.IsNullOrEmpty(tpoFiliais) || tpoFiliais.Contains(item["FILIAL"]))
                    {
                        // IPI devolution handling applies to TPOs starting with 3 or 7 when the
                        // branch parameter DESATIVA_DESTAQUE_IPI_DEVOLUCAO_COMPRA is "S". The ST
                        // variant on the next line applies only to TPOs starting with 3.
                        var plDesativaDestaqueIPIDevolucaoCompra = ((item["TPO"].StartsWith("3") || item["TPO"].StartsWith("7")) && DesativaDestaqueIpiDevolucaoCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext)))) ? true : false;
                        var plDesativaDestaqueSTDevolucaoCompra = (item["TPO"].StartsWith("3") && DesativaDestaqueStDevolucaoCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext)))) ? true : false;
                        // Builds a per-note query on the CFO breakdown table. It aliases the
                        // client or supplier code as TERCEIRO and joins CADACFOCAD for the CFOP
                        // description and type.
                        bSql = "select NUMNOTA, SERIE, ";
                        bSql += TipoResumoIcms == TipoResumoIcms.Saida ? "cfo.CODCLIE as TERCEIRO, " : "cfo.CODFOR as TERCEIRO, ";
                        bSql += @"CFO.NUMORD, CFO.CFO, CFO.CODNATOP, CFO.BASEICM, CFO.BASEICM2, CFO.BASEICM3, CFO.BASEICM4, CFO.BASEICM5, CFO.ALQICM,
                        CFO.ALQICM2, CFO.ALQICM3, CFO.ALQICM4, CFO.ALQICM5, CFO.VALICM, CFO.VALICM2, CFO.VALICM3, CFO.VALICM4, CFO.VALICM5, CFO.OUTRICM,
                        CFO.VALSEMICM, CFO.BASEIPI, CFO.ALIQIPI, CFO.OUTRIPI, CFO.VALSEMIPI, CFO.VALSUBSTRI, CFO.VALTRIBDIF, CFO.BASESTRIB, CFO.OBSVALORIPI,
                        CFO.OBSBASESUBSTRI, CFO.OBSVALSUBSTRI, CFO.BASEEXCEDENTE, CFO.VICMSDIF, CFO.DIFERENCABASE, CAD.DESCCFO, CAD.TIPO, ";
                        bSql += TipoResumoIcms == TipoResumoIcms.Saida ? " CFO.VALIPI " :
                                               " CFO.VALIPI AS VALIPI ";
                        bSql += TipoResumoIcms == TipoResumoIcms.Saida ? " FROM CFOSAIDCAD CFO " :
                                               " FROM CFOENTRCAD CFO ";
                        bSql += "LEFT JOIN CADACFOCAD CAD ON CFO.CFO = CAD.CFO";
                        // NUMORD is parsed to int before being placed in the SQL text, so a
                        // non-numeric value throws here rather than reaching the database.
                        bSql += $" where cfo.NUMORD = {Convert.ToInt32(item["NUMORD"])} ";
                        // When service notes are not to be printed, outgoing CFOs are left out if
                        // they appear on items with product code 00000 or on a product whose
                        // CADTEXTCAD TAXISS is nonzero.
                        if (TipoResumoIcms == TipoResumoIcms.Saida && ImprimirNotaDeServico.Valor == "N")
                        {
                            bSql += $@" AND CFO.CFO NOT IN (SELECT CFO FROM ITNFSAICAD WHERE NUMORD = {Convert.ToInt32(item["NUMORD"])}
                            AND (CODPRO = '00000' OR CODPRO IN (SELECT CODPRO FROM CADTEXTCAD WHERE TAXISS <> 0)))";
                        }
                        var resultado = ExecutarSQL.Dict(bSql, dbContext);
                        // Empty numeric columns become "0,00", so the Convert.ToDecimal calls
                        // below read zero instead of failing on an empty string.
                        resultado = AjustarValoresNulos(resultado);
                        var baseDeCalculo = 0.00M;
                        var valorICMS = 0.00M;
                        // The number of CFO rows decides, in CalcularValorCfop, whether the note's
                        // whole VALCONTAB is used or the accounting value is rebuilt from each
                        // row's parts.
                        var countResultadoCfo = resultado.Count();
                        foreach (var itemCfo in resultado)
                        {
                            // Sums the five ICMS base slots, and valorICMS below sums the five tax
                            // value slots. For example, BASEICM 100 and BASEICM2 50 with the rest
                            // zero give a base of 150.
                            baseDeCalculo = Convert.ToDecimal(itemCfo["BASEICM"]) + Convert.ToDecimal(itemCfo["BASEICM2"])
                            + Convert.ToDecimal(itemCfo["BASEICM3"]) + Convert.ToDecimal(itemCfo["BASEICM4"])
                            + Convert.ToDecimal(itemCfo["BASEICM5"]);
                            valorICMS = Convert.ToDecimal(itemCfo["VALICM"]) + Convert.ToDecimal(itemCfo["VALICM2"])
                            + Convert.ToDecimal(itemCfo["VALICM3"]) + Convert.ToDecimal(itemCfo["VALICM4"])
                                + Convert.ToDecimal(itemCfo["VALICM5"]);
                            // When ST is not highlighted on a purchase return and the other-ICMS
                            // amount equals the ST observation amount, OUTRICM is zeroed so the
                            // amount is not counted as other ICMS. For example, OUTRICM 40 with
                            // OBSVALSUBSTRI 40 leaves OUTRICM at 0, while 40 with 30 leaves it
                            // unchanged. This must run before CalcularValorCfop, which adds
                            // OUTRICM.
                            if (plDesativaDestaqueSTDevolucaoCompra &&
                                Convert.ToDecimal(itemCfo["OUTRICM"]) > 0.00M &&
                                Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) > 0.00M &&
                                Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) == Convert.ToDecimal(itemCfo["OUTRICM"]))
                            {
                                itemCfo["OUTRICM"] = "0.00";
                            }
                            // Accounting value for this CFO row. The note header's ICMSIPI feeds
                            // the IPI rule inside.
                            var valorCalculoCfop = CalcularValorCfop(itemCfo, Convert.ToDecimal(item["VALCONTAB"]), plDesativaDestaqueIPIDevolucaoCompra, plDesativaDestaqueSTDevolucaoCompra, item["ICMSIPI"], countResultadoCfo);
                            // The IPI and ST columns default to zero and are filled only when the
                            // note's TPO is not in the ignored list and Modelo is 2.
                            var plValorIpi = 0.00M;
                            var plValorSubstituicaoTributaria = 0.00M;
                            if (string.IsNullOrEmpty(tpov) || item["TPO"] != tpov)
                            {
                                // tpoIgnorados is a comma-joined string, so Contains performs a
                                // substring match against it rather than a lookup of whole
                                // entries.
                                if (!tpoIgnorados.Contains(item["TPO"]) && Modelo.Valor == 2)
                                {
                                    // IPI is reported when any listed case holds: an outgoing note
                                    // with a positive VALIPI and no IPI devolution handling; a
                                    // positive OBSVALORIPI under that handling; or the company
                                    // highlighting IPI on purchases with a positive VALIPI on
                                    // entries or a positive OBSVALORIPI.
                                    if ((TipoResumoIcms == TipoResumoIcms.Saida && !plDesativaDestaqueIPIDevolucaoCompra && Convert.ToDecimal(itemCfo["VALIPI"]) > 0.00M)
                                    || (plDesativaDestaqueIPIDevolucaoCompra && Convert.ToDecimal(itemCfo["OBSVALORIPI"]) > 0.00M)
                                    || ((TipoResumoIcms == TipoResumoIcms.Entrada) &&
                                        DestacaIpiNaCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) &&
                                        Convert.ToDecimal(itemCfo["VALIPI"]) > 0.00M)
                                    || ((DestacaIpiNaCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) &&
                                        Convert.ToDecimal(itemCfo["OBSVALORIPI"]) > 0.00M)
                                    || ((TipoResumoIcms == TipoResumoIcms.Entrada) & plDesativaDestaqueIPIDevolucaoCompra) && Convert.ToDecimal(itemCfo["OBSVALORIPI"]) > 0.00M))
                                    {
                                        // Outgoing notes take OBSVALORIPI under IPI devolution
                                        // handling and VALIPI otherwise. Incoming notes prefer a
                                        // positive OBSVALORIPI under that handling, and otherwise
                                        // choose VALIPI or OBSVALORIPI by the company's
                                        // DESTACA_IPI_COMPRA setting.
                                        if (TipoResumoIcms == TipoResumoIcms.Saida)
                                        {
                                            plValorIpi = plDesativaDestaqueIPIDevolucaoCompra ? Convert.ToDecimal(itemCfo["ObsValorIPI"]) : Convert.ToDecimal(itemCfo["ValIPI"]);
                                        }
                                        else
                                        {
                                            if (plDesativaDestaqueIPIDevolucaoCompra && Convert.ToDecimal(itemCfo["OBSVALORIPI"]) > 0.00M)
                                            {
                                                plValorIpi = Convert.ToDecimal(itemCfo["ObsValorIPI"]);
                                            }
                                            else
                                            {
                                                plValorIpi = DestacaIpiCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) ? Convert.ToDecimal(itemCfo["VALIPI"]) : Convert.ToDecimal(itemCfo["OBSVALORIPI"]);
                                            }
                                        }
                                    }
                                    // ST is reported in any of four cases: an outgoing note with a
                                    // positive VALSUBSTRI and no ST devolution handling; a
                                    // positive OBSVALSUBSTRI under that handling; an incoming note
                                    // with a positive VALSUBSTRI when the company highlights ST on
                                    // purchases; or a positive OBSVALSUBSTRI when the branch does
                                    // not disable ST highlighting.
                                    if ((TipoResumoIcms == TipoResumoIcms.Saida && !plDesativaDestaqueSTDevolucaoCompra && Convert.ToDecimal(itemCfo["VALSUBSTRI"]) > 0.00M)
                                    || (plDesativaDestaqueSTDevolucaoCompra && Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) > 0.00M)
                                    || ((TipoResumoIcms == TipoResumoIcms.Entrada) &&
                                        DestacaSubstituicaoCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) &&
                                        Convert.ToDecimal(itemCfo["VALSUBSTRI"]) > 0.00M)
                                    || ((!DesativaDestaqueStDevolucaoCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) && Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) > 0.00M)))
                                    {
                                        // Outgoing notes use the observation ST under devolution
                                        // handling and VALSUBSTRI otherwise. Incoming notes choose
                                        // between the two by DESTACA_SUBSTITUICAO_COMPRA.
                                        if (TipoResumoIcms == TipoResumoIcms.Saida)
                                        {
                                            plValorSubstituicaoTributaria = plDesativaDestaqueSTDevolucaoCompra ? Convert.ToDecimal(itemCfo["ObsValSubsTri"]) : Convert.ToDecimal(itemCfo["VALSUBSTRI"]);
                                        }
                                        else
                                        {
                                            plValorSubstituicaoTributaria = DestacaSubstituicaoCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) ? Convert.ToDecimal(itemCfo["VALSUBSTRI"]) : Convert.ToDecimal(itemCfo["ObsValSubsTri"]);
                                        }
                                    }
                                }
                            }
                            // An empty CFOP code becomes a single space, so rows without a CFOP
                            // still group together under one key.
                            var codigo = itemCfo["CFO"] == string.Empty ? " " : itemCfo["CFO"];
                            // Other-ICMS amount that is added to OutrosValores. It already
                            // reflects the zeroing done before CalcularValorCfop.
                            var CaminhoCFO = Convert.ToDecimal(itemCfo["OUTRICM"]);
                            if (plDesativaDestaqueSTDevolucaoCompra && Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) > 0.00M && Convert.ToDecimal(itemCfo["OUTRICM"]) > 0.00M
                            && Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]) == Convert.ToDecimal(itemCfo["OUTRICM"]))
                            {
                                CaminhoCFO = 0.00M;
                            }
                            // Rows are grouped by CFOP: the first row for a code fixes its name,
                            // type and emission date, and later rows only add to the amounts. For
                            // example, two rows for the same code with accounting values 100 and
                            // 50 end as one entry holding 150.
                            if (!dadosSaida.Any(p => p.CodigoCfop == codigo))
                            {
                                var obj = new ObjetoDeSaida
                                {
                                    CodigoCfop = codigo,
                                    NomeCfop = itemCfo["DESCCFO"] == string.Empty ? " " : itemCfo["DESCCFO"],
                                    Tipo = itemCfo["TIPO"],
                                    DataEmissao = Convert.ToDateTime(item["DTEMIS"]),
                                    Ordgrupo = "  ",
                                    ValorContabil = valorCalculoCfop,
                                    BaseDeCalculo = baseDeCalculo,
                                    ValorImposto = valorICMS,
                                    ValorSemImposto = Convert.ToDecimal(itemCfo["VALSEMICM"]),
                                    OutrosValores = CaminhoCFO,
                                    ValorSubstituicaoTributaria = plValorSubstituicaoTributaria,
                                    ValorIpi = plValorIpi,
                                };
                                dadosSaida.Add(obj);
                            }
                            else
                            {
                                // The Any check above guarantees a match exists, so FirstOrDefault
                                // does not return null here.
                                var update = dadosSaida.FirstOrDefault(p => p.CodigoCfop == codigo);
                                update.ValorContabil += valorCalculoCfop;
                                update.BaseDeCalculo += baseDeCalculo;
                                update.ValorImposto += valorICMS;
                                update.ValorSemImposto += Convert.ToDecimal(itemCfo["VALSEMICM"]);
                                update.OutrosValores += CaminhoCFO;
                                update.ValorSubstituicaoTributaria += plValorSubstituicaoTributaria;
                                update.ValorIpi += plValorIpi;
                            }
                        }
                    }
                }
            }
            // Entries keep the order in which each CFOP code was first met, which follows the
            // ordering of the note query.
            Dados = dadosSaida;
            return ResultadoOperacao<ResumoDeIcmsDataSet>.Sucesso(this);
        }

        /// <summary>
        /// <para>Verifica se os valores vem nulos e se vier ajusta os valores para 0.00</para>
        /// <para>ID 46645</para>            
        /// </summary>
        /// <param name="resultado">Retorno do SQL</param>
        private List<Dictionary<string, string>> AjustarValoresNulos(List<Dictionary<string, string>> resultado)
        {
            // Each CFO column that is later read as a number is set to "0,00" when null or empty.
            // The list is changed in place and also returned. A key missing from the dictionary
            // would make the indexer throw, so these names must match the columns selected in
            // _Carregar.
            foreach (var item in resultado)
            {
                item["BASEICM"] = string.IsNullOrEmpty(item["BASEICM"]) ? "0,00" : item["BASEICM"];
                item["BASEICM2"] = string.IsNullOrEmpty(item["BASEICM2"]) ? "0,00" : item["BASEICM2"];
                item["BASEICM3"] = string.IsNullOrEmpty(item["BASEICM3"]) ? "0,00" : item["BASEICM3"];
                item["BASEICM4"] = string.IsNullOrEmpty(item["BASEICM4"]) ? "0,00" : item["BASEICM4"];
                item["BASEICM5"] = string.IsNullOrEmpty(item["BASEICM5"]) ? "0,00" : item["BASEICM5"];
                item["ALQICM"] = string.IsNullOrEmpty(item["ALQICM"]) ? "0,00" : item["ALQICM"];
                item["ALQICM2"] = string.IsNullOrEmpty(item["ALQICM2"]) ? "0,00" : item["ALQICM2"];
                item["ALQICM3"] = string.IsNullOrEmpty(item["ALQICM3"]) ? "0,00" : item["ALQICM3"];
                item["ALQICM4"] = string.IsNullOrEmpty(item["ALQICM4"]) ? "0,00" : item["ALQICM4"];
                item["ALQICM5"] = string.IsNullOrEmpty(item["ALQICM5"]) ? "0,00" : item["ALQICM5"];
                item["VALICM"] = string.IsNullOrEmpty(item["VALICM"]) ? "0,00" : item["VALICM"];
                item["VALICM2"] = string.IsNullOrEmpty(item["VALICM2"]) ? "0,00" : item["VALICM2"];
                item["VALICM3"] = string.IsNullOrEmpty(item["VALICM3"]) ? "0,00" : item["VALICM3"];
                item["VALICM4"] = string.IsNullOrEmpty(item["VALICM4"]) ? "0,00" : item["VALICM4"];
                item["VALICM5"] = string.IsNullOrEmpty(item["VALICM5"]) ? "0,00" : item["VALICM5"];
                item["OUTRICM"] = string.IsNullOrEmpty(item["OUTRICM"]) ? "0,00" : item["OUTRICM"];
                item["VALSEMICM"] = string.IsNullOrEmpty(item["VALSEMICM"]) ? "0,00" : item["VALSEMICM"];
                item["BASEIPI"] = string.IsNullOrEmpty(item["BASEIPI"]) ? "0,00" : item["BASEIPI"];
                item["ALIQIPI"] = string.IsNullOrEmpty(item["ALIQIPI"]) ? "0,00" : item["ALIQIPI"];
                item["OUTRIPI"] = string.IsNullOrEmpty(item["OUTRIPI"]) ? "0,00" : item["OUTRIPI"];
                item["VALSEMIPI"] = string.IsNullOrEmpty(item["VALSEMIPI"]) ? "0,00" : item["VALSEMIPI"];
                item["VALSUBSTRI"] = string.IsNullOrEmpty(item["VALSUBSTRI"]) ? "0,00" : item["VALSUBSTRI"];
                item["VALTRIBDIF"] = string.IsNullOrEmpty(item["VALTRIBDIF"]) ? "0,00" : item["VALTRIBDIF"];
                item["BASESTRIB"] = string.IsNullOrEmpty(item["BASESTRIB"]) ? "0,00" : item["BASESTRIB"];
                item["OBSVALORIPI"] = string.IsNullOrEmpty(item["OBSVALORIPI"]) ? "0,00" : item["OBSVALORIPI"];
                item["OBSBASESUBSTRI"] = string.IsNullOrEmpty(item["OBSBASESUBSTRI"]) ? "0,00" : item["OBSBASESUBSTRI"];
                item["OBSVALSUBSTRI"] = string.IsNullOrEmpty(item["OBSVALSUBSTRI"]) ? "0,00" : item["OBSVALSUBSTRI"];
                item["BASEEXCEDENTE"] = string.IsNullOrEmpty(item["BASEEXCEDENTE"]) ? "0,00" : item["BASEEXCEDENTE"];
                item["VICMSDIF"] = string.IsNullOrEmpty(item["VICMSDIF"]) ? "0,00" : item["VICMSDIF"];
                item["DIFERENCABASE"] = string.IsNullOrEmpty(item["DIFERENCABASE"]) ? "0,00" : item["DIFERENCABASE"];
                item["VALIPI"] = string.IsNullOrEmpty(item["VALIPI"]) ? "0,00" : item["VALIPI"];
                item["BASEICM"] = string.IsNullOrEmpty(item["BASEICM"]) ? "0,00" : item["BASEICM"];
            }
            return resultado;
        }

        /// <summary>
        /// Returns the accounting value attributed to one CFO row. With one row or none, the note's
        /// VALCONTAB is used whole. With several rows, the value is rebuilt from the row's ICMS
        /// bases, VALSEMICM, OUTRICM and BASEEXCEDENTE, plus VALTRIBDIF on outgoing notes, then
        /// optionally observation ST and IPI.
        /// </summary>
        private decimal CalcularValorCfop(Dictionary<string, string> itemCfo, decimal ValorContabil, bool plDesativaDestaqueIPIDevolucaoCompra, bool plDesativaDestaqueSTDevolucaoCompra, string icmsIpi, int countResultadoCfo)
        {
            var valorCalculoCfop = 0.00M;
            if (countResultadoCfo <= 1)
            {
                valorCalculoCfop = ValorContabil;
            }
            else
            {
                // For example, BASEICM 100, VALSEMICM 20, OUTRICM 30 and BASEEXCEDENTE 0 give 150.
                // An outgoing note with VALTRIBDIF 5 reaches 155 before the ST and IPI additions.
                valorCalculoCfop = Convert.ToDecimal(itemCfo["BASEICM"]) + Convert.ToDecimal(itemCfo["BASEICM2"])
                + Convert.ToDecimal(itemCfo["BASEICM3"]) + Convert.ToDecimal(itemCfo["BASEICM4"])
                + Convert.ToDecimal(itemCfo["BASEICM5"]) + Convert.ToDecimal(itemCfo["VALSEMICM"])
                + Convert.ToDecimal(itemCfo["OUTRICM"]) + Convert.ToDecimal(itemCfo["BASEEXCEDENTE"]);
                valorCalculoCfop += TipoResumoIcms == TipoResumoIcms.Saida ? Convert.ToDecimal(itemCfo["VALTRIBDIF"]) : 0.00M;
                // In the cases accepted by AdicionarValorObservacaoStAoCfop, OBSVALSUBSTRI is
                // added; a zero there adds nothing.
                if (AdicionarValorObservacaoStAoCfop(plDesativaDestaqueSTDevolucaoCompra, Convert.ToDecimal(itemCfo["VALSUBSTRI"]), Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"])))
                {
                    valorCalculoCfop += Convert.ToDecimal(itemCfo["OBSVALSUBSTRI"]);
                }
                // VALIPI is added when ApuraIpi and ConsideraIpiOutrosIcms both return true and
                // the note's ICMSIPI is "N". Otherwise, a positive OBSVALORIPI is added when the
                // company highlights IPI on purchases or IPI devolution handling applies.
                if (ApuraIpi(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) &&
                ConsideraIpiOutrosIcms(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) &&
                    icmsIpi == "N")
                {
                    valorCalculoCfop += Convert.ToDecimal(itemCfo["VALIPI"]);
                }
                else
                {
                    if ((DestacaIpiNaCompra(dbContext, BuscarOidFilial((CodigoFilial.Valor, dbContext))) || plDesativaDestaqueIPIDevolucaoCompra) && Convert.ToDecimal(itemCfo["OBSVALORIPI"]) > 0.00M)
                    {
                        valorCalculoCfop += Convert.ToDecimal(itemCfo["ObsValorIpi"]);
                    }
                }
            }
            return valorCalculoCfop;
        }

        /// <summary>
        /// Returns true in three cases: an incoming note under ST devolution handling with both
        /// VALSUBSTRI and OBSVALSUBSTRI positive; any incoming note without that handling; or an
        /// outgoing note with it. An outgoing note without the handling always gets false.
        /// </summary>
        private bool AdicionarValorObservacaoStAoCfop(bool plDesativaDestaqueSTDevolucaoCompra, decimal valSubstri, decimal obsValSubstri)
        {
            var retorno = false;
            if (((TipoResumoIcms == TipoResumoIcms.Entrada) & plDesativaDestaqueSTDevolucaoCompra) && valSubstri > 0.00M && obsValSubstri > 0.00M ||
            (TipoResumoIcms == TipoResumoIcms.Entrada && !plDesativaDestaqueSTDevolucaoCompra)||
            (TipoResumoIcms == TipoResumoIcms.Saida & plDesativaDestaqueSTDevolucaoCompra))
            {
                retorno = true;
            }
            return retorno;
        }

        /// <summary>
        /// Both queries return the same column names, with the supplier code aliased as CODCLIE for
        /// entries, so _Carregar reads either result the same way.
        /// </summary>
        private string ConsultaBase()
        {
            var bSql = string.Empty;
            if (TipoResumoIcms == TipoResumoIcms.Saida)
            {
                bSql = @"SELECT NUMORD,
                                       TPO,
                                       FILIAL,
                                       TIPONF,
                                       VALCONTAB,
                                       VALIPI,
                                       ICMSIPI ,
                                       CODCLIE CODCLIE,
                                       DTEMIS
                                FROM NFSAIDACAD ";
            }
            else
            {
                bSql = @"SELECT NUMORD,
                                       TPO,
                                       FILIAL,
                                       TIPONF,
                                       VALCONTAB,
                                       VALIPI,
                                       ICMSIPI ,
                                       CODFOR CODCLIE,
                                       DTEMIS
                                FROM NFENTRACAD ";
            }
            return bSql;

        }

        /// <summary>
        /// Builds the WHERE text for the note query, optionally followed by ORDER BY. Cancelled
        /// notes are excluded in both modes and LIF = 1 is always required. Outgoing notes also
        /// need ATUALIZ = 1 and FLAGEMIT = 1.
        /// </summary>
        private string ClausulaWhere()
        {
            var tpoFiliais = MontarStringFiliaisRelacionadas(dbContext, CodigoFilial.Valor);
            var tpov = string.Empty;
            if (TipoResumoIcms == TipoResumoIcms.Saida)
            {
                tpov = @"WHERE ATUALIZ = 1
                          AND LIF = 1
                          AND FLAGEMIT = 1
                          AND DTCANCEL IS NULL  ";
            }
            else 
            {
                tpov = @"WHERE LIF = 1
                          AND DTCANCEL IS NULL  ";
            }
            // The null-conditional checks let a filter that was never initialized count as not
            // set.
            if (DataInicial?.FiltroPreenchido() ?? false)
            {
                tpov = tpov + " AND " + DataInicial.ToSqlWhere("DTEMIS") + " ";
            }
            if (DataFinal?.FiltroPreenchido() ?? false)
            {
                tpov = tpov + " AND " + DataFinal.ToSqlWhere("DTEMIS");
            }
            // Arrival dates are filtered only on entry notes, so these bounds are ignored for the
            // outgoing summary.
            if (TipoResumoIcms == TipoResumoIcms.Entrada && (DataInicialChegada?.FiltroPreenchido() ?? false))
            {
                tpov = tpov + " AND " + DataInicialChegada.ToSqlWhere("DTCHEG") + " ";
            }
            if (TipoResumoIcms == TipoResumoIcms.Entrada && (DataFinalChegada?.FiltroPreenchido() ?? false))
            {
                tpov = tpov + " AND " + DataFinalChegada.ToSqlWhere("DTCHEG");
            }
            if (TipoResumoIcms == TipoResumoIcms.Saida && ImprimirNotaDeServico.Valor == "N")
            {
                // Skips outgoing notes whose service value equals the whole accounting value, but
                // keeps notes whose accounting value is zero.
                tpov = tpov + " AND (VALSERVICO != VALCONTAB OR VALCONTAB = 0) ";
            }
            // The branch filter becomes an equality on FILIAL through ToSqlWhere. With no branch
            // set, notes of every branch are fetched.
            if (CodigoFilial.FiltroPreenchido())
            {
                tpov = tpov + " AND " + CodigoFilial.ToSqlWhere("FILIAL");
            }
            // The ORDER BY is appended last, and only when QuebraDeTotalPorDia is "S". This is why
            // _Carregar checks for it before adding NUMORD.
            if (QuebraDeTotalPorDia.FiltroPreenchido())
            {
                if (QuebraDeTotalPorDia.Valor == "S")
                {
                    tpov += " ORDER BY DTEMIS, TIPONF ";
                }
            }
            return tpov;
        }

        // Serve para ignorar os TPOS das NFs que são pai de outros TPOS.
        private string ObterTpoIgnorados(EnterpriseDBContext dbContext)
        {
            var resultadoTpoIgnorados = string.Empty;
            // Counts DESCENDENCIATPO links per TPO that has a named parent, and keeps those whose
            // count differs from their NIVEL.
            var bSql = @"SELECT COUNT(1), TPO.HIERARQUIAMASCARA, TPO.NIVEL, TPO_PAI.NOME, TPO_PAI.oid, tpo.HIERARQUIANUMERO
                        FROM DESCENDENCIATPO  D
                        JOIN TPO_R TPO ON TPO.OID = D.RSUB
                        LEFT JOIN TPO_R TPO_PAI on TPO_PAI.oid = TPO.rescopo
                        WHERE TPO_PAI.NOME is not null
                        GROUP BY TPO.HIERARQUIAMASCARA, TPO.NIVEL, TPO_PAI.NOME, TPO_PAI.oid, tpo.HIERARQUIANUMERO
                        HAVING COUNT(1) <> TPO.NIVEL";
            var tpoIgnorados = ExecutarSQL.Dict(bSql, dbContext);
            foreach (var item in tpoIgnorados)
            {
                // Each kept HIERARQUIANUMERO is appended with a trailing comma, so a query with no
                // rows yields an empty string.
                resultadoTpoIgnorados = resultadoTpoIgnorados + item["HIERARQUIANUMERO"] + ",";
            }
            return resultadoTpoIgnorados;
        }

        private string MontarStringFiliaisRelacionadas(EnterpriseDBContext dbContext, string codigoFilial)
        {
            // Starts with the quoted branch code and appends each branch returned by
            // ListarFiliaisIntegradasEstoque, giving a list such as 'A','B'. An empty code skips
            // the lookup and returns just two quotes.
            var tpoFiliais = "'" + codigoFilial + "'";
            if (!string.IsNullOrEmpty(codigoFilial))
            {
                var resultado = new ListarFiliaisIntegradasEstoque().Executar(new ListarFiliaisIntegradasEstoqueInput { FilialCodigo = codigoFilial }, dbContext)
                .RBang();
                foreach (var filial in resultado.Filiais)
                {
                    tpoFiliais = tpoFiliais + ",'" + filial.Codigo + "'";
                }
            }
            return tpoFiliais;
        }
        private string FilialIntegrarEstoqueMovimentacao(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Filial.FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO, OidItem = oidFilial };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor;
        }

        private bool NotaCuponIndicacaoValores(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Branch-level parameter read for this branch's OID. Only the value "S" counts as
            // true, so a null or any other value reads as false.
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Filial.NOTA_CUPOM_INDICACAO_VALORES, OidItem = oidFilial };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        private bool DesativaDestaqueIpiDevolucaoCompra(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Same "S" test for DESATIVA_DESTAQUE_IPI_DEVOLUCAO_COMPRA, checked once per note for
            // TPOs starting with 3 or 7.
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Filial.DESATIVA_DESTAQUE_IPI_DEVOLUCAO_COMPRA, OidItem = oidFilial };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        /// <summary>
        /// <para>Desativa o destaque de ICMS ST na devolução de Compra</para>
        /// <para>ID: 65041</para>            
        /// </summary>
        /// <param name="dbContext">Possui a conexão com o banco</param>
        /// <param name="oidFilial">Lista de Filiais a serem puxadas</param>
        /// <returns></returns>
        private bool DesativaDestaqueStDevolucaoCompra(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Same "S" test for DESATIVA_DESTAQUE_ST_DEVOLUCAO_COMPRA. Besides the per-note flag,
            // _Carregar also calls this directly inside the ST condition.
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Filial.DESATIVA_DESTAQUE_ST_DEVOLUCAO_COMPRA, OidItem = oidFilial };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        private bool ApuraIpi(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Company-level parameter read for item 1, so the oidFilial argument does not change
            // the result.
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Empresa.APURA_IPI, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        private bool ConsideraIpiOutrosIcms(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Filial.CONSIDERA_IPI_OUTROS_ICMS, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "N";
        }

        private bool DestacaIpiNaCompra(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Company-level DESTACA_IPI_COMPRA read for item 1; it is true only for "S".
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Empresa.DESTACA_IPI_COMPRA, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        /// <summary>
        /// <para>Verifica se o ST está sendo destacado em Notas de Entrada de Compra</para>
        /// <para>ID: 65041</para>            
        /// </summary>
        /// <param name="dbContext">Possui a conexão com o banco</param>
        /// <param name="oidFilial">Lista de Filiais a serem puxadas</param>
        /// <returns></returns>
        private bool DestacaSubstituicaoCompra(EnterpriseDBContext dbContext, int oidFilial)
        {
            // Company-level parameter read for item 1. It decides whether incoming notes report
            // VALSUBSTRI or the observation ST.
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Empresa.DESTACA_SUBSTITUICAO_COMPRA, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        private bool DestacaIpiCompra(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput { NomeInterno = Parametros.NucleoComercial.Empresa.DESTACA_IPI_COMPRA, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor == "S";
        }

        private string TpoVarejo(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput { NomeInterno = Parametros.SistemaVendas.Empresa.TPOVAREJO, OidItem = 1 };
            return new ObterParametros().Executar(input, dbContext, returnNullValue: true).Resultado.Valor;
        }
    }
}
