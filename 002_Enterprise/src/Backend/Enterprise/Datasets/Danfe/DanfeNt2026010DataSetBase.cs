/*
 * Builds the parameter map and the ordered item rows that a JSON-fed DANFE report needs for one
 * fiscal note, identified by its order number and branch. _Carregar first decides whether the note
 * is outgoing, which picks the note, complement and item tables used in the SQL, and then reads
 * the single note row; if there is none it returns success with nothing loaded. Otherwise it reads
 * the item rows, fills the parameter dictionary through MontarParametros and P, turns each SQL row
 * into a report item with MontarItem, and lets the subclass order them. Subclasses hook in through
 * CompletarParametros, CompletarItem, OrganizarItens and DescontoPorItemAtivo, and these run after
 * the shared steps. ToJson and ObterParametros only read the state left by the last _Carregar
 * call.
 */
namespace Enterprise.Datasets.Danfe
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Enterprise.DB;
    using Enterprise.Datasets.Lib;
    using Enterprise.Models;
    using static Enterprise.Utils.Parametros.SistemaVendas;
    using Microsoft.EntityFrameworkCore;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Estrutura base do DANFE completo conforme o leiaute da Nota Técnica 2025.001 (versão 2026.010).
    /// Centraliza as consultas, a apuração e a montagem de todos os parâmetros que o relatório precisa, para
    /// que as variantes apenas mapeiem as tabelas e os parâmetros equivalentes e cuidem do que é específico
    /// de cada empresa (logotipo, textos adicionais, opções do usuário).
    /// </summary>
    public abstract class DanfeNt2026010DataSetBase : Dataset<DanfeNt2026010DataSetBase>
    {
        /// <summary>
        /// TpEmis value that makes MontarParametros build an FSDA code with MontarCodigoFsda; any
        /// other TpEmis leaves that code empty.
        /// </summary>
        public const int TipoEmissaoFsda = 5;

        // Códigos dos parâmetros do sistema.
        private const int DefinicaoDadosDanfe = 33502;
        /// <summary>
        /// DefinicaoDadosDanfe is paired with this value and the next two in AditivoExiste, testing
        /// three company switches: hide the invoice box, hide the ISS box, and append ICMS totals
        /// to the complementary information.
        /// </summary>
        private const int ValorExcluiQuadroFormaPagar = 33602;
        private const int ValorExcluiQuadroIss = 33601;
        private const int ValorTotalDeIcms = 34572;
        /// <summary>
        /// DefinicaoFormaDePagar with ValorExcluiFormaPagamento also blanks FormaPagamento. The
        /// user-copy definition is read as an S/N text on the user, and the credit-transfer
        /// definition as an S/N text on the note's TPO row.
        /// </summary>
        private const int DefinicaoFormaDePagar = 33572;
        private const int ValorExcluiFormaPagamento = 34720;
        private const int DefinicaoDoUsuarioCopia = 37841;
        private const int DefinicaoDoTpoTransferenciaDeCredito = 37839;

        /// <summary>
        /// TOP limit in MontarDuplicatas; since rows are ordered by due date, installments beyond
        /// this count, which have the latest due dates, never reach the report.
        /// </summary>
        private const int LimiteDeDuplicatas = 60;
        /// <summary>
        /// The SQL LEFT cuts xProd to this many characters before the item description is built, so
        /// the additional information appended afterwards does not count against the limit.
        /// </summary>
        private const int LimiteDeCaracteresDaDescricaoDoProduto = 254;
        /// <summary>
        /// Only a key of exactly this length goes through FormatarChaveDanfe; keys of other lengths
        /// are printed unchanged.
        /// </summary>
        private const int TamanhoDaChaveDeAcesso = 44;
        /// <summary>
        /// ColunaCodigoLarga becomes S when any trimmed product code is longer than this; a
        /// 6-character code turns it on and a 5-character code does not.
        /// </summary>
        private const int LimiteDaColunaDeCodigoEstreita = 5;
        /// <summary>
        /// Zero-padding widths for the back-page stamp: note 123 with series 1 becomes 000123/001.
        /// </summary>
        private const int DigitosDoNumeroDaNotaNoVerso = 6;
        private const int DigitosDaSerieNoVerso = 3;
        private const int TpNfSaida = 1;

        protected readonly int numeroOrdem;
        /// <summary>
        /// Resolves empresaOid in _Carregar and keys the branch-level parameter reads.
        /// </summary>
        protected readonly int filialOid;
        /// <summary>
        /// Never null after the constructor, so option reads need no null checks.
        /// </summary>
        protected readonly DanfeOpcoes opcoes;

        /// <summary>
        /// Manifest resource names read by ImagemEmbarcadaEmBase64; a name with no matching
        /// embedded resource yields an empty parameter rather than an exception.
        /// </summary>
        private const string RecursoMarcaCopia = "Enterprise.Datasets.Danfe.Recursos.MarcaCopia.png";
        private const string RecursoMarcaSemValorFiscal = "Enterprise.Datasets.Danfe.Recursos.MarcaSemValorFiscal.png";

        /// <summary>
        /// Ordinal comparison makes parameter names case-sensitive; writing the same name twice
        /// through P keeps only the last value.
        /// </summary>
        private readonly Dictionary<string, string> _parametros = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Cleared and refilled by every _Carregar call and also assigned to Dados, so both refer
        /// to the same list.
        /// </summary>
        private readonly List<Dictionary<string, object>> _itens = new List<Dictionary<string, object>>();

        protected DanfeNt2026010DataSetBase(EnterpriseDBContext dbContext, int numeroOrdem, int filialOid, DanfeOpcoes opcoes)
            : base(dbContext, null, null, null)
        {
            this.dbContext = dbContext;
            this.numeroOrdem = numeroOrdem;
            this.filialOid = filialOid;
            // A null options object is replaced by defaults, so every later read of opcoes works
            // without null checks.
            this.opcoes = opcoes ?? new DanfeOpcoes();

            CodigoMenuAcesso = "";
            // JSON is the only format this type can produce, because ToXml throws.
            SerializarFormato = FormatoSerializacao.Json;
        }

        /// <summary>
        /// Parâmetros do relatório já apurados e devidamente formatados. Montado por
        /// <see cref="_Carregar"/>, enviado no JSON via <see cref="ToJson"/> e acessado por
        /// <see cref="ObterParametros"/>.
        /// </summary>
        public IReadOnlyDictionary<string, string> ParametrosDoDanfe => _parametros;

        /// <summary>
        /// Linhas do subdataset "det" já organizadas na ordem em que serão impressas.
        /// </summary>
        public IReadOnlyList<Dictionary<string, object>> Itens => _itens;

        /// <summary>
        /// Comes from a separate ContarItensDoDanfe query, not from Itens, and is set even when no
        /// note row is found.
        /// </summary>
        public int QuantidadeItensDaNota { get; private set; }

        /// <summary>
        /// Indica se a nota tem dados de DANFE.
        /// </summary>
        public bool TemDadosDeDanfe { get; private set; }

        /// <summary>
        /// Set first in _Carregar; the note SQL, the item SQL, ObterFormaDePagamento and the ICMS
        /// totals query all branch on it to pick tables and columns.
        /// </summary>
        public bool NotaDeSaida { get; private set; }

        /// <summary>
        /// Out-of-range option values fall back to 4 places: 0, a negative value or 6 become 4,
        /// while 2 stays 2.
        /// </summary>
        protected int CasasValorUnitario => NormalizarCasasDecimais(opcoes.CasasDecimaisValorUnitario);
        protected int CasasQuantidade => NormalizarCasasDecimais(opcoes.CasasDecimaisQuantidade);

        /// <summary>
        /// Aceita apenas um valor plausível; caso contrário, devolve o padrão histórico do relatório.
        /// </summary>
        private static int NormalizarCasasDecimais(int casas)
        {
            // Accepted range is 1 to 4 inclusive.
            return casas > 0 && casas <= 4 ? casas : 4;
        }

        /// <summary>
        /// Indica que o desconto do item deve ser mostrado num campo próprio, em vez de já vir descontado do
        /// valor total do item.
        /// </summary>
        protected virtual bool DescontoPorItemAtivo => false;

        /// <summary>
        /// Complemento do conjunto de parâmetros, feito pela variante do sistema depois que o núcleo comum
        /// terminou – é ele que define o logotipo, os textos adicionais e as opções do usuário da sua empresa.
        /// </summary>
        protected virtual void CompletarParametros(Dictionary<string, object> nota)
        {
        }

        /// <summary>
        /// Acrescenta campos específicos da variante ao item já montado.
        /// </summary>
        protected virtual void CompletarItem(Dictionary<string, object> itemDoJson, Dictionary<string, object> linhaSql)
        {
        }

        /// <summary>
        /// Organiza os itens na ordem de impressão. O BIRT percorre as linhas exatamente na ordem em que vêm,
        /// então a ordenação precisa acontecer aqui.
        /// </summary>
        protected virtual List<Dictionary<string, object>> OrganizarItens(List<Dictionary<string, object>> itens)
        {
            // Default keeps the SQL order, which MontarSqlDosItens already takes from the
            // ORDENACAO_ITEM_NF parameter, with nItem as the tiebreaker.
            return itens;
        }

        // --- Ponto de entrada da classe base -------------------------------------------------------

        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            // No preconditions are checked; a missing note is handled in _Carregar by returning
            // success with TemDadosDeDanfe false.
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Filters and parameters come from the constructor and are built in _Carregar, so this
        /// hook and the next one do nothing.
        /// </summary>
        protected override void _InicializaFiltros()
        {
        }

        protected override void _InicializaParametros()
        {
        }

        public override ResultadoOperacao<DanfeNt2026010DataSetBase> _Carregar()
        {
            // Clearing first means a repeated call never mixes results from two loads.
            _parametros.Clear();
            _itens.Clear();

            // Must run before any SQL is built, because both queries interpolate table names, and
            // the note query also chooses the CondPag column, based on NotaDeSaida.
            NotaDeSaida = ConsultasDanfeNt2026010.NotaEhDeSaida(dbContext, numeroOrdem);

            // FirstOrDefault gives 0 when the branch is not found; AditivoExiste then returns
            // false for every company switch, since it skips oids of 0 or less.
            var empresaOid = dbContext.Filiais.Where(p => p.Oid == filialOid).Select(p => p.EmpresaOid).FirstOrDefault();

            // Only the first row is used. The INNER JOINs to ComplNfFat, the note table and its
            // complement mean a note missing any of those rows returns no row, which makes
            // TemDadosDeDanfe false.
            var notas = ExecutarSQL.DictAsObject(MontarSqlDaNota(), dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));
            TemDadosDeDanfe = notas.Count > 0;
            // Computed before the early return, so callers get an item count even when there is no
            // DANFE data.
            QuantidadeItensDaNota = ConsultasDanfeNt2026010.ContarItensDoDanfe(dbContext, numeroOrdem);

            if (!TemDadosDeDanfe)
            {
                // This early success leaves the parameters and items empty and does not touch
                // Dados.
                return ResultadoOperacao<DanfeNt2026010DataSetBase>.Sucesso(this);
            }

            var nota = notas[0];
            // empresaOid is needed here because the item ordering comes from a company parameter.
            var itensSql = ExecutarSQL.DictAsObject(MontarSqlDosItens(empresaOid), dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));

            // Parameters are built before the items. MontarParametros inspects the raw SQL rows,
            // not the converted items, for MostrarCsosn and ColunaCodigoLarga.
            MontarParametros(nota, itensSql, empresaOid);

            // Each SQL row becomes one report item; OrganizarItens may then reorder or filter them
            // before they are stored.
            var itens = itensSql.Select(l => MontarItem(l)).ToList();
            _itens.AddRange(OrganizarItens(itens));

            // Dados points at the same list that Itens exposes.
            Dados = _itens;

            return ResultadoOperacao<DanfeNt2026010DataSetBase>.Sucesso(this);
        }

        private string MontarSqlDaNota()
        {
            // Only NotaDeSaida is interpolated: it picks the tables and decides whether CondPag is
            // read or forced to 0, while the note number stays a bound parameter. The LEFT JOIN
            // keeps notes without transport data, and for them NumOrdTransporte comes back empty,
            // which turns ExibeTransporte off. The OUTER APPLY takes at most one local row with
            // TipoLocal 'E', so several local rows cannot duplicate the note.
            return $@"
        SELECT d.NumOrd, d.nNF, d.Serie, d.TpNF, d.TpEmis, d.FinNFe, d.xNome, d.xFan, d.IE, d.IEst, d.CNPJ, d.Fone,
               d.InfCanhoto, d.Natop, d.InfCpl, d.InfAdFisco, d.xLgr, d.Nro, d.xCpl, d.xBairro, d.xMun, d.UF, d.Cep, d.cMun,
               d.vNF, d.vBC, d.vICMS, d.vBCST, d.vST, d.vProd, d.vFrete, d.vSeg, d.vDesc, d.vOutro, d.vIPI,
               d.CnpjD, d.xNomeD, d.FoneD, d.xLgrD, d.xCplD, d.NroD, d.xBairroD, d.xMunD, d.CepD, d.UFD, d.IED,
               d.dSaiEnt, d.hSaiEnt, d.dEmi, d.LogoDanfe,
               d.CRT, d.vFCP, d.vFCPST, d.vICMSUFDest, d.vFCPUFDest,
               dt.NumOrd AS NumOrdTransporte,
               dt.ModFrete, dt.Cnpj AS Cnpjt, dt.Cpf AS Cpft, dt.xNome AS xNomet, dt.Ie AS Iet, dt.xEnder AS Enderecot,
               dt.xMun AS xMunt, dt.Placa, dt.Uf AS Uft, dt.UfPlaca, dt.RNtc, dt.QVol, dt.Esp, dt.Marca AS MarcaT, dt.NVol,
               dt.Pesol, dt.Pesob,
               cl.ImpDtSai, cl.Observ,
               cp.ChavedeAcessoNfe, cp.NumeroProtocolo, cp.FlagEmitContingencia, cp.ReciboDpec, cp.DhProtocolo, cp.DhReciboDpec,
               nf.Filial, nf.Tpo, nf.NumPed, {(NotaDeSaida ? "nf.CondPag" : "0")} AS CondPag,
               l.CNPJ AS CnpjLocal, l.XLgr AS XLgrL, l.Nro AS NroL, l.XCpl AS XCplL, l.XBairro AS XBairroL, l.XMun AS XMunL, l.UF AS UFL
        FROM DadosNotaNFE d
            LEFT JOIN DadosTransporteNFE dt ON d.NumOrd = dt.NumOrd
            INNER JOIN ComplNfFat cl ON d.NumOrd = cl.NumOrd
            INNER JOIN {ConsultasDanfeNt2026010.TabelaDaNota(NotaDeSaida)} nf ON d.NumOrd = nf.NumOrd
            INNER JOIN {ConsultasDanfeNt2026010.TabelaDoComplementoDaNota(NotaDeSaida)} cp ON nf.NumOrd = cp.NumOrd
            OUTER APPLY (SELECT TOP 1 CNPJ, XLgr, Nro, XCpl, XBairro, XMun, UF FROM DadosLocalNFE
                          WHERE NumOrd = d.NumOrd AND TipoLocal = 'E') l
        WHERE d.NumOrd = @numOrd";
        }

        private string MontarSqlDosItens(int empresaOid)
        {
            // The parameter is trimmed and upper-cased before ColunaDeOrdenacaoDosItens maps it to
            // a column expression that uses the aliases d and itf.
            var ordenacao = ObterParametroTexto(Enterprise.Utils.Parametros.SistemaVendas.Empresa.ORDENACAO_ITEM_NF, empresaOid).Trim().ToUpperInvariant();
            var colunaDeOrdenacao = ConsultasDanfeNt2026010.ColunaDeOrdenacaoDosItens(ordenacao, "d", "itf");
            // This join text provides alias t for the tributes columns, including NumOrdTributos,
            // which AcrescentarTributosDaReforma reads.
            var juncao = ConsultasDanfeNt2026010.JuncaoDosTributosDoItem("d");

            // The item join compares nItem with Item cast to int. d.nItem is appended as a second
            // ORDER BY key unless it is already the chosen column: a chosen column X gives "X,
            // d.nItem", and d.nItem gives just "d.nItem".
            return $@"
            SELECT d.NumOrd, d.nItem, d.CProd, LEFT(d.xProd, {LimiteDeCaracteresDaDescricaoDoProduto}) AS xProd, d.CSOSN, d.infadprod, d.NCM, d.Orig, d.Cfop, d.uCom, d.qCom,
                   d.vUnCom, d.VProd, d.VDesc, d.CST, d.Vbc, d.VICMS, d.Vipi, d.Picms, d.Pipi, d.Vbcst, d.VICMSST, itf.Localiz,
                   d.uTrib, d.qTrib, d.vUnTrib, d.VBCIPI,
                   t.NumOrd AS NumOrdTributos, t.cClassTribCBSIBS, t.vBCCBSIBS, t.pIBSUF, t.vIBSUF, t.pIBSMun, t.vIBSMun, t.pCBS, t.vCBS, t.pAliqEfetUF, t.pAliqEfetMun, t.pAliqEfetCBS, t.vBCIS, t.pIS, t.vIS
            FROM DadosItemNFE d
                INNER JOIN {ConsultasDanfeNt2026010.TabelaDosItensDaNota(NotaDeSaida)} itnf ON d.NumOrd = itnf.NumOrd AND d.nItem = CAST(itnf.Item AS int)
                LEFT JOIN ItemFilEst itf ON itnf.CodPro = itf.CodPro AND itnf.Filial = itf.Filial
                {juncao}
            WHERE d.NumOrd = @numOrd
            ORDER BY {colunaDeOrdenacao}{(colunaDeOrdenacao == "d.nItem" ? string.Empty : ", d.nItem")}";
        }

        // --- Montagem dos parâmetros ---------------------------------------------------------------

        protected static string SimNao(bool valor)
        {
            // Report flags use S and N; EhSim reads the same convention back without regard to
            // case.
            return valor ? "S" : "N";
        }

        /// <summary>
        /// Reads the same branch-level flag that MontarParametros uses for RotuloReimpressao and
        /// for splitting the complementary information, so subclasses can follow the same rule.
        /// </summary>
        protected bool ImprimirReimpressaoDadosAdicionais()
        {
            return EhSim(ObterParametroTexto("IMPRIMIR_REIMPRESSAO_DADOS_ADICIONAIS_DANFE", filialOid));
        }

        /// <summary>
        /// Every parameter passes through here: null becomes empty, the text is sanitized for
        /// CP-1252, and any earlier value under the same name is replaced.
        /// </summary>
        protected void P(string nome, string valor)
        {
            _parametros[nome] = FormatadoresDanfe.SanitizarParaCp1252(valor ?? string.Empty);
        }

        private void MontarParametros(Dictionary<string, object> nota, List<Dictionary<string, object>> itensSql, int empresaOid)
        {
            // TipoOperacao prints 1 when TpNF equals this value, and 2 for anything else,
            // including a missing TpNF.
            var tpEmissao = 1;
            // A null origin counts as empty; only an empty origin allows the copy mark and the
            // reprint label.
            var origemDaImpressao = (opcoes.Origem ?? string.Empty).Trim();

            // Missing numeric fields default to 0; for FlagEmitContingencia this selects the
            // authorization-protocol label and field layout.
            var flagContingencia = FormatadoresDanfe.DecimalOuNulo(nota["FlagEmitContingencia"]) ?? 0;
            var tpEmis = FormatadoresDanfe.DecimalOuNulo(nota["TpEmis"]) ?? 0;
            var finalidade = FormatadoresDanfe.DecimalOuNulo(nota["FinNFe"]) ?? 0;
            var tpo = FormatadoresDanfe.Aparar(nota["Tpo"]);

            var imprimirDataSaida = FormatadoresDanfe.Aparar(nota["ImpDtSai"]);
            // The exit date prints when ImpDtSai is blank or S; any other value, such as N, hides
            // it.
            var exibeDataSaida = imprimirDataSaida.Length == 0 || imprimirDataSaida == "S";

            // Each switch is an Aditivo row on the company with definition DefinicaoDadosDanfe and
            // the given numeric value.
            var ocultarQuadroFatura = AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorExcluiQuadroFormaPagar);
            var ocultarQuadroIss = AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorExcluiQuadroIss);
            var imprimirTotalIcms = AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorTotalDeIcms);

            // The credit-transfer adjustment needs both FinNFe equal to 3 and an S text on the
            // note's TPO for the credit-transfer definition; when it is on, volume count and
            // weights are blanked further down.
            var transferenciaDeCreditoIcms = finalidade == 3 && TpoLigado(tpo, DefinicaoDoTpoTransferenciaDeCredito);
            // The logo switch is read at company level, while the reprint flag on the next line is
            // read at branch level.
            var ocultarLogotipo = EhSim(ObterParametroTexto(Enterprise.Utils.Parametros.NucleoComercial.Empresa.OCULTAR_LOGOTIPO_DANFE, empresaOid));
            var imprimirReimpressao = EhSim(ObterParametroTexto("IMPRIMIR_REIMPRESSAO_DADOS_ADICIONAIS_DANFE", filialOid));

            // The copy mark needs an empty print origin, a positive user oid and the user's latest
            // aditivo text equal to S; short-circuit evaluation skips the query when the first two
            // fail.
            var copia = origemDaImpressao == "" && opcoes.UsuarioOid > 0
                        && EhSim(ObterTextoDoAditivo(opcoes.UsuarioOid, DefinicaoDoUsuarioCopia));

            // The homologation notice applies only to outgoing notes with numeroOrdem above 7 that
            // have a complement row and a history entry matching the LIKE pattern; incoming notes
            // never get it.
            var homologacao = NotaDeSaida && numeroOrdem > 7 &&
                              dbContext.ComplementosNotaFiscalSaida.AsNoTracking().Any(c => c.NumeroOrdem == numeroOrdem) &&
                              dbContext.HistoricosNfe.AsNoTracking().Any(h => h.NumeroOrdem == numeroOrdem && EF.Functions.Like(h.Historico, "%recuperado% Amb : %2%"));

            // chaveValida accepts a non-empty, all-digit key of any length, while the formatted
            // key below also requires exactly TamanhoDaChaveDeAcesso characters.
            var chave = FormatadoresDanfe.Aparar(nota["ChavedeAcessoNfe"]);
            var chaveValida = chave.Length > 0 && chave.All(char.IsDigit);
            // The FSDA code is built only for TpEmis 5, but the protocol field and the contingency
            // barcode use it only when FlagEmitContingencia is 1.
            var dadoFsda = tpEmis == TipoEmissaoFsda ? MontarCodigoFsda(nota, true) : string.Empty;

            // --- Identificação e datas
            P("NumeroNota", FormatadoresDanfe.FormatarInteiroSimples(nota["nNF"]));
            P("Serie", FormatadoresDanfe.FormatarInteiroSimples(nota["Serie"]));
            P("TipoOperacao", FormatadoresDanfe.DecimalOuNulo(nota["TpNF"]) == tpEmissao ? "1" : "2");
            P("NaturezaOperacao", FormatadoresDanfe.Aparar(nota["Natop"]));
            // Date and time both come from dEmi; the formatting helpers split the same value into
            // two fields.
            P("DataEmissao", FormatadoresDanfe.FormatarData(nota["dEmi"]));
            P("HoraEmissao", FormatadoresDanfe.FormatarHora(nota["dEmi"]));
            P("DataSaida", FormatadoresDanfe.FormatarData(nota["dSaiEnt"]));
            P("HoraSaida", FormatadoresDanfe.FormatarHora(nota["dSaiEnt"]));
            P("ImprimeDataSaida", SimNao(exibeDataSaida));

            // --- Chave e contingência
            P("ChaveAcessoFormatada", chave.Length == TamanhoDaChaveDeAcesso ? FormatadoresDanfe.FormatarChaveDanfe(chave) : chave);
            P("CodigoBarrasChave", chaveValida ? chave : string.Empty);
            P("FlagContingencia", FormatadoresDanfe.FormatarInteiroSimples(flagContingencia));
            P("RotuloProtocolo", RotuloDoProtocolo(flagContingencia));
            P("DadosCampoProtocolo", MontarCampoProtocolo(nota, flagContingencia, dadoFsda));
            // Only flags 1 and 3 carry a contingency message; 0, 2 and any other value leave it
            // empty.
            P("MensagemContingencia", flagContingencia == 1 ? "DANFE em contingência, impresso em decorrência de problemas técnicos"
                                     : flagContingencia == 3 ? "DANFE impresso em contingência - DPEC regularmente recebida pela Receita Federal do Brasil"
                                     : string.Empty);
            // The authenticity-check text shows for flags 0 and 3 only.
            P("ExibeConsultaAutenticidade", SimNao(flagContingencia == 0 || flagContingencia == 3));
            // The contingency barcode needs flag 1 and a non-empty, all-digit FSDA code;
            // MontarCodigoFsda already returns empty when any of its pieces is not numeric.
            P("CodigoBarrasContingencia", flagContingencia == 1 && dadoFsda.Length > 0 && dadoFsda.All(char.IsDigit) ? dadoFsda : string.Empty);

            // --- Emitente
            var nomeEmitente = FormatadoresDanfe.Aparar(nota["xNome"]);
            P("NomeEmitente", nomeEmitente);
            // The stub uses the fantasy name only when xNome is blank.
            P("NomeEmitenteCanhoto", nomeEmitente.Length > 0 ? nomeEmitente : FormatadoresDanfe.Aparar(nota["xFan"]));
            P("EnderecoEmitenteCompleto", MontarEnderecoDoEmitente(nota));
            P("Ie", FormatadoresDanfe.Aparar(nota["IE"]));
            P("IeSt", FormatadoresDanfe.Aparar(nota["IEst"]));
            P("CnpjEmitente", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CNPJ"])));

            // --- Destinatário e local de entrega
            P("NomeDestinatario", FormatadoresDanfe.Aparar(nota["xNomeD"]));
            P("CnpjDestinatario", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CnpjD"])));
            // Number and complement are appended only when present: street, number and complement
            // give "street, number - complement", while a blank number and complement leave just
            // the street.
            P("EnderecoDestinatario", FormatadoresDanfe.Aparar(nota["xLgrD"])
                                      + (FormatadoresDanfe.Aparar(nota["NroD"]).Length > 0 ? ", " + FormatadoresDanfe.Aparar(nota["NroD"]) : string.Empty)
                                      + (FormatadoresDanfe.Aparar(nota["xCplD"]).Length > 0 ? " - " + FormatadoresDanfe.Aparar(nota["xCplD"]) : string.Empty));
            P("BairroDestinatario", FormatadoresDanfe.Aparar(nota["xBairroD"]));
            P("CepDestinatario", FormatadoresDanfe.FormatarCepDanfe(FormatadoresDanfe.Aparar(nota["CepD"])));
            P("MunicipioDestinatario", FormatadoresDanfe.Aparar(nota["xMunD"]));
            P("FoneDestinatario", FormatadoresDanfe.FormatarTelefoneDoDestinatario(nota["FoneD"]));
            P("UfDestinatario", FormatadoresDanfe.Aparar(nota["UFD"]));
            P("IeDestinatario", FormatadoresDanfe.Aparar(nota["IED"]));

            // An empty local CNPJ means no delivery-location block: both fields stay empty even if
            // the APPLY returned address columns.
            var cnpjLocal = FormatadoresDanfe.Aparar(nota["CnpjLocal"]);
            P("CnpjLocalEntrega", cnpjLocal.Length > 0 ? FormatadoresDanfe.FormatarCnpjOuCpfLocalDeEntrega(cnpjLocal) : string.Empty);
            // Street, number, complement and district are always joined by single spaces, even
            // when some are blank; city and UF get a " - " separator only when they are filled.
            P("EnderecoLocalEntrega", cnpjLocal.Length == 0 ? string.Empty
                                      : FormatadoresDanfe.Aparar(nota["XLgrL"]) + " " + FormatadoresDanfe.Aparar(nota["NroL"]) + " "
                                        + FormatadoresDanfe.Aparar(nota["XCplL"]) + " " + FormatadoresDanfe.Aparar(nota["XBairroL"])
                                        + (FormatadoresDanfe.Aparar(nota["XMunL"]).Length == 0 ? "" : " - ") + FormatadoresDanfe.Aparar(nota["XMunL"])
                                        + (FormatadoresDanfe.Aparar(nota["UFL"]).Length == 0 ? "" : " - ") + FormatadoresDanfe.Aparar(nota["UFL"]));

            // --- Fatura e pagamento
            var quadroPagamento = MontarQuadroPagamento();
            // Either the hidden invoice box or the separate payment-form exclusion switch blanks
            // this field, and only then is the lookup query skipped.
            P("FormaPagamento", ocultarQuadroFatura || AditivoExiste(empresaOid, DefinicaoFormaDePagar, ValorExcluiFormaPagamento)
                                ? string.Empty : ObterFormaDePagamento(empresaOid));
            // Duplicatas is filled whether or not the invoice box is shown; ExibeQuadroFatura
            // carries that choice separately.
            P("Duplicatas", MontarDuplicatas());
            P("QuadroPagamento", quadroPagamento);
            P("ExibeQuadroFatura", SimNao(!ocultarQuadroFatura));
            // The payment box shows only when at least one grouped payment row exists.
            P("ExibeQuadroPagamento", SimNao(quadroPagamento.Length > 0));

            // --- Impostos e totais
            P("BaseCalculoIcms", FormatadoresDanfe.FormatarNumero(nota["vBC"]));
            P("ValorIcms", FormatadoresDanfe.FormatarNumero(nota["vICMS"]));
            P("BaseCalculoIcmsSt", FormatadoresDanfe.FormatarNumero(nota["vBCST"]));
            P("ValorIcmsSt", FormatadoresDanfe.FormatarNumero(nota["vST"]));
            P("ValorProdutos", FormatadoresDanfe.FormatarNumero(nota["vProd"]));
            P("ValorFrete", FormatadoresDanfe.FormatarNumero(nota["vFrete"]));
            P("ValorSeguro", FormatadoresDanfe.FormatarNumero(nota["vSeg"]));
            P("ValorDesconto", FormatadoresDanfe.FormatarNumero(nota["vDesc"]));
            P("OutrasDespesas", FormatadoresDanfe.FormatarNumero(nota["vOutro"]));
            P("ValorIpi", FormatadoresDanfe.FormatarNumero(nota["vIPI"]));

            // Totals for the new taxes come from a separate query. A null result makes each total
            // below print 0, and ValorTotalDaNota receives a null first argument next to the
            // note's vNF.
            var tributosDaNota = ConsultasDanfeNt2026010.ObterTributosDaNota(dbContext, numeroOrdem);
            P("ValorTotalNota", FormatadoresDanfe.FormatarNumero(
                FormatadoresDanfeNt2026010.ValorTotalDaNota(tributosDaNota?.ValorTotalDaNota, FormatadoresDanfe.DecimalOuNulo(nota["vNF"]))));

            // --- FCP e DIFAL
            var vFCP = FormatadoresDanfe.DecimalOuNulo(nota["vFCP"]);
            var vFCPST = FormatadoresDanfe.DecimalOuNulo(nota["vFCPST"]);
            var vDifalUfDestino = FormatadoresDanfe.DecimalOuNulo(nota["vICMSUFDest"]);
            var vFcpUfDestino = FormatadoresDanfe.DecimalOuNulo(nota["vFCPUFDest"]);

            P("ValorFcp", FormatadoresDanfeNt2026010.ValorDoCampoFcpDifal(vFCP));
            P("ValorFcpSt", FormatadoresDanfeNt2026010.ValorDoCampoFcpDifal(vFCPST));
            P("ValorDifalUfDestino", FormatadoresDanfeNt2026010.ValorDoCampoFcpDifal(vDifalUfDestino));
            P("ValorFcpUfDestino", FormatadoresDanfeNt2026010.ValorDoCampoFcpDifal(vFcpUfDestino));
            P("ExibeLinhaFcpDifal", SimNao(FormatadoresDanfeNt2026010.ExibeLinhaFcpDifal(vFCP, vFCPST, vDifalUfDestino, vFcpUfDestino)));

            // --- Reforma tributária: totais tomados da apuração da nota
            P("TotalCbs", FormatadoresDanfe.FormatarNumero(tributosDaNota?.Cbs ?? 0));
            P("TotalIbsUf", FormatadoresDanfe.FormatarNumero(tributosDaNota?.IbsUf ?? 0));
            P("TotalIbsMunicipio", FormatadoresDanfe.FormatarNumero(tributosDaNota?.IbsMunicipio ?? 0));
            P("TotalImpostoSeletivo", FormatadoresDanfe.FormatarNumero(tributosDaNota?.ImpostoSeletivo ?? 0));
            P("TotalIbsMonofasico", FormatadoresDanfe.FormatarNumero(tributosDaNota?.IbsMonofasico ?? 0));
            P("TotalCbsMonofasica", FormatadoresDanfe.FormatarNumero(tributosDaNota?.CbsMonofasica ?? 0));
            // The retention totals here and TipoRegimeApuracaoIbsCbs below are always sent empty,
            // which keeps their keys present in the JSON.
            P("TotalIbsMonofasicoPorRetencao", string.Empty);
            P("TotalCbsMonofasicaPorRetencao", string.Empty);
            // The monophasic line flag gets the raw nullable totals, not the zero-defaulted values
            // used above.
            P("ExibeLinhaMonoIbsCbs", SimNao(FormatadoresDanfeNt2026010.ExibeLinhaMonofasicoIbsCbs(tributosDaNota?.IbsMonofasico, tributosDaNota?.CbsMonofasica)));

            P("CodigoRegimeTributario", FormatadoresDanfeNt2026010.DescricaoDoCrt(nota["CRT"]));
            P("TipoRegimeApuracaoIbsCbs", string.Empty);

            // --- Transporte
            var cnpjTransportadora = FormatadoresDanfe.Aparar(nota["Cnpjt"]);
            P("NomeTransportadora", FormatadoresDanfe.Aparar(nota["xNomet"]));
            P("FretePorConta", DescricaoDoFrete(nota["ModFrete"]));
            P("Placa", FormatadoresDanfe.Aparar(nota["Placa"]));
            P("UfPlaca", FormatadoresDanfe.Aparar(nota["UfPlaca"]));
            P("CnpjTransportadora", cnpjTransportadora.Length > 0 ? FormatadoresDanfe.FormatarCnpjOuCpfDanfe(cnpjTransportadora)
                                     : FormatadoresDanfe.Aparar(nota["Cpft"]).Length > 0
                                        ? FormatadoresDanfe.AplicarMascara(FormatadoresDanfe.Aparar(nota["Cpft"]), "999.999.999-99")
                                        : string.Empty);
            P("EnderecoTransportadora", FormatadoresDanfe.Aparar(nota["Enderecot"]));
            P("MunicipioTransportadora", FormatadoresDanfe.Aparar(nota["xMunt"]));
            P("UfTransportadora", FormatadoresDanfe.Aparar(nota["Uft"]));
            P("CodigoAntt", FormatadoresDanfe.Aparar(nota["RNtc"]));
            P("IeTransportadora", FormatadoresDanfe.Aparar(nota["Iet"]));

            // --- Volumes e pesos
            P("QuantidadeVolumes", transferenciaDeCreditoIcms ? " " : FormatadoresDanfe.FormatarInteiroSimples(nota["QVol"]));
            P("EspecieVolumes", FormatadoresDanfe.Aparar(nota["Esp"]));
            // The brand comes from the first CarVoluFat row by Item, not from the MarcaT column of
            // the note query.
            P("MarcaVolumes", ObterMarcaDoVolume());
            P("NumeracaoVolumes", FormatadoresDanfe.Aparar(nota["NVol"]));
            P("PesoBruto", transferenciaDeCreditoIcms ? " " : FormatadoresDanfe.FormatarNumero(nota["Pesob"], 3));
            P("PesoLiquido", transferenciaDeCreditoIcms ? " " : FormatadoresDanfe.FormatarNumero(nota["Pesol"], 3));

            // --- Informações complementares
            var infcomplementares = MontarInformacoesComplementares(nota, out var semTotalizadores);
            if (imprimirTotalIcms)
            {
                infcomplementares = AcrescentarTotalizadoresDeIcms(infcomplementares);
            }

            // In reprint mode the first field is empty and the second gets the text without ICMS
            // totals; otherwise the first field gets the text with any totals and the second stays
            // empty.
            P("InformacoesComplementares", imprimirReimpressao ? string.Empty : infcomplementares);
            P("InformacoesComplementares2", imprimirReimpressao ? semTotalizadores : string.Empty);
            P("InformacoesCanhoto", FormatadoresDanfe.Aparar(nota["InfCanhoto"]));
            P("Observacao", FormatadoresDanfe.Aparar(nota["Observ"]));

            // --- Opções do DANFE. As imagens das faixas viajam embarcadas no parâmetro, em Base64.
            P("MarcaCopia", SimNao(copia));
            // The reprint label needs both the branch flag and an empty print origin.
            P("RotuloReimpressao", SimNao(imprimirReimpressao && origemDaImpressao == ""));
            P("AvisoHomologacao", SimNao(homologacao));
            P("PreDanfe", SimNao(opcoes.PreDanfe));
            P("ImagemMarcaCopia", copia ? ImagemEmbarcadaEmBase64(RecursoMarcaCopia) : string.Empty);
            P("ImagemMarcaSemValorFiscal", opcoes.PreDanfe ? ImagemEmbarcadaEmBase64(RecursoMarcaSemValorFiscal) : string.Empty);
            P("OcultarLogotipo", SimNao(ocultarLogotipo));

            // The logo path stored on the note wins when the file exists and can be read;
            // otherwise the options logo is used, which may be null.
            var logotipo = ObterLogotipo(FormatadoresDanfe.Aparar(nota["LogoDanfe"]));
            P("TemLogotipo", SimNao(logotipo != null && logotipo.Length > 0));
            // TipoLogotipo is 1 when there is no logo; with a logo it is 1 only when the option is
            // 1, and 2 for every other option value.
            P("TipoLogotipo", logotipo != null && logotipo.Length > 0 ? (opcoes.TipoLogotipo == 1 ? "1" : "2") : "1");
            P("Logotipo", logotipo != null && logotipo.Length > 0 ? Convert.ToBase64String(logotipo) : string.Empty);

            // Only the first item row is checked, so a note whose first item has no CSOSN gets N
            // even if later items have one.
            P("MostrarCsosn", SimNao(itensSql.Count > 0 && FormatadoresDanfe.Aparar(itensSql[0]["CSOSN"]).Length > 0));
            // The Count check guards Max, which throws on an empty sequence.
            P("ColunaCodigoLarga", SimNao(itensSql.Count > 0 && itensSql.Max(i => FormatadoresDanfe.Aparar(i["CProd"]).Length) > LimiteDaColunaDeCodigoEstreita));
            P("ExibeIss", SimNao(!ocultarQuadroIss));
            // The stub switch is read per branch and interpreted by ExibeCanhoto.
            P("ExibeCanhoto", SimNao(FormatadoresDanfeNt2026010.ExibeCanhoto(
                ObterParametroTexto("DANFE_SUPRIMIR_IMPRESSAO_CANHOTO", filialOid))));
            // The transport box appears only when the LEFT JOIN found a transport row; a missing
            // row shows up as null or DBNull.
            P("ExibeTransporte", SimNao(nota["NumOrdTransporte"] != null && !(nota["NumOrdTransporte"] is DBNull)));
            // ISSQN and QR code are always off in this layout.
            P("ExibeIssqn", "N");
            P("ExibeQrCode", "N");
            P("AjusteTransfCreditoIcms", SimNao(transferenciaDeCreditoIcms));
            P("DestacarDescontoPorItem", SimNao(DescontoPorItemAtivo));
            // Invariant culture keeps a decimal point, and the format drops trailing zeros: 0.5
            // gives "0.5", 1.25 gives "1.25" and 2 gives "2".
            P("AjusteMargemInferiorCm", opcoes.AjusteMargemInferiorCm.ToString("0.##", CultureInfo.InvariantCulture));

            // Número da nota e a série para o carimbo da folha de dados adicionais do verso.
            P("BlocoVersoNumeroNotaSerie", FormatadoresDanfe.FormatarInteiroSimples(nota["nNF"]).PadLeft(DigitosDoNumeroDaNotaNoVerso, '0')
                                            + "/" + FormatadoresDanfe.FormatarInteiroSimples(nota["Serie"]).PadLeft(DigitosDaSerieNoVerso, '0'));

            // The back-page stamp repeats the emitter CNPJ and the emission date with the same
            // formatting as the front page.
            P("BlocoVersoCnpj", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CNPJ"])));
            P("BlocoVersoDataEmissao", FormatadoresDanfe.FormatarData(nota["dEmi"]));
            // Branch code and fantasy name are joined by "-", and the hyphen remains even when
            // either part is blank.
            P("BlocoVersoFilial", FormatadoresDanfe.Aparar(nota["Filial"]) + "-" + FormatadoresDanfe.Aparar(nota["xFan"]));

            // The back image comes from a file path in the options; a blank path, a missing file
            // or an unreadable file gives an empty parameter.
            P("ImagemVerso", LerArquivoEmBase64(opcoes.CaminhoImagemVerso));

            // Runs last, so the subclass sees every common parameter and can replace any of them
            // through P.
            CompletarParametros(nota);
        }

        // --- Parâmetros formatados -----------------------------------------------------------------

        /// <summary>Rótulo do grupo que carrega o número de protocolo.</summary>
        private static string RotuloDoProtocolo(decimal flag)
        {
            // Flags 0 and 2 share the authorization label; flags outside 0 to 3 get no label.
            if (flag == 0 || flag == 2) { return "NÚMERO DO PROTOCOLO DE AUTORIZAÇÃO DA NF-e"; }
            if (flag == 1) { return "DADOS DA NF-e"; }
            if (flag == 3) { return "NÚMERO DE REGISTRO DPEC"; }
            return string.Empty;
        }

        /// <summary>
        /// Field text follows the same flags: authorization protocol for 0 and 2, the masked FSDA
        /// code for 1, the DPEC receipt for 3, and nothing otherwise, followed by a date and time
        /// when one is available.
        /// </summary>
        private static string MontarCampoProtocolo(Dictionary<string, object> nota, decimal flag, string dadoFsda)
        {
            string dado;
            if (flag == 0 || flag == 2) { dado = FormatadoresDanfe.FormatarProtocoloDeAutorizacao(nota["NumeroProtocolo"]); }
            else if (flag == 1) { dado = FormatadoresDanfe.AplicarMascara(dadoFsda, "9999.9999.9999.9999.9999.9999.9999.9999.9999"); }
            else if (flag == 3) { dado = FormatadoresDanfe.Aparar(nota["ReciboDpec"]); }
            else { dado = string.Empty; }

            // DhProtocolo takes precedence over DhReciboDpec whatever the flag is; values that are
            // not DateTime, such as DBNull, are skipped. Times use the dd/MM/yyyy HH:mm pattern.
            string dataHora = nota["DhProtocolo"] is DateTime dhp ? dhp.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture)
                              : nota["DhReciboDpec"] is DateTime dhr ? dhr.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture)
                              : string.Empty;

            // Without a date the text is returned alone, so an empty protocol with no date gives
            // an empty field, while a protocol with a date gives "protocol - date time".
            return dataHora.Length == 0 ? dado : dado + " - " + dataHora;
        }

        /// <summary>
        /// Monta o código do FSDA (contingência emitida em formulário de segurança) e acrescenta o dígito
        /// verificador; com <paramref name="corrigir"/>, o CNPJ e o dia são completados com zeros à esquerda.
        /// </summary>
        public static string MontarCodigoFsda(Dictionary<string, object> nota, bool corrigir = true)
        {
            // Only the first two characters of the formatted cMun are kept; a shorter value is
            // used whole.
            var cMun = FormatadoresDanfe.FormatarInteiroSimples(nota["cMun"]);
            cMun = cMun.Length >= 2 ? cMun.Substring(0, 2) : cMun;

            var tpEmis = FormatadoresDanfe.FormatarInteiroSimples(nota["TpEmis"]);
            var cnpj = FormatadoresDanfe.Aparar(nota["CnpjD"]);
            // The total is written with two decimals, the point is removed, and the result is
            // left-padded to 14 digits: 1234.5 becomes "1234.50", then "123450", then
            // "00000000123450".
            var vNF = ((FormatadoresDanfe.DecimalOuNulo(nota["vNF"]) ?? 0).ToString("F2", CultureInfo.InvariantCulture)).Replace(".", string.Empty).PadLeft(14, '0');
            // Each indicator is 1 when its base is positive and 2 when it is zero, negative or
            // missing.
            var verifBase = (FormatadoresDanfe.DecimalOuNulo(nota["vBC"]) ?? 0) > 0 ? "1" : "2";
            var verifST = (FormatadoresDanfe.DecimalOuNulo(nota["vBCST"]) ?? 0) > 0 ? "1" : "2";
            // An emission date that is not a DateTime gives day 0. With corrigir the day is padded
            // to two digits (7 becomes "07"); without it, it stays "7".
            var diaDoMes = nota["dEmi"] is DateTime d ? d.Day : 0;
            var dia = corrigir ? diaDoMes.ToString("00") : diaDoMes.ToString(CultureInfo.InvariantCulture);

            if (corrigir)
            {
                // CNPJ padding happens only with corrigir; without it the code length varies with
                // the CNPJ length.
                cnpj = cnpj.PadLeft(14, '0');
            }

            // Concatenation order defines the code: cMun prefix, TpEmis, recipient CNPJ, total,
            // base indicator, ST indicator, day.
            var chave = cMun + tpEmis + cnpj + vNF + verifBase + verifST + dia;
            // Any non-digit piece, such as a CNPJ stored with dots, makes the whole result empty
            // rather than producing a check digit over invalid text.
            if (!chave.All(char.IsDigit))
            {
                return string.Empty;
            }

            var dv = FormatadoresDanfe.CalcularDigitoVerificadorFsda(chave, corrigir);
            return chave + dv.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the emitter address parts in a fixed order; each optional part is added, with its
        /// prefix, only when filled.
        /// </summary>
        private static string MontarEnderecoDoEmitente(Dictionary<string, object> nota)
        {
            // Concatena um trecho do endereço apenas quando o campo está preenchido.
            string Trecho(string chave, string prefixo = " - ")
            {
                return FormatadoresDanfe.Aparar(nota[chave]).Length <= 0 ? string.Empty : prefixo + FormatadoresDanfe.Aparar(nota[chave]);
            }

            string fone = FormatadoresDanfe.FormatarTelefoneDoEmitente(nota["Fone"]);
            // The street has no prefix, so a blank street makes the text start with " - ". The
            // phone is added only when its text is non-empty and its numeric value is not zero, so
            // a phone stored as 0 is left out. The CEP follows with " / Cep ".
            string[] secoes = new string[]
            {
                FormatadoresDanfe.Aparar(nota["xLgr"]),Trecho("Nro",prefixo: " - "),Trecho("xCpl",prefixo: " - "),Trecho("xBairro",prefixo: " - "),Trecho("xMun",prefixo: " - "),Trecho("UF",prefixo: " - "),
                FormatadoresDanfe.Aparar(nota["Fone"]).Length > 0 && (FormatadoresDanfe.DecimalOuNulo(nota["Fone"]) ?? 0) != 0 ? " - Tel " + fone : string.Empty,
                FormatadoresDanfe.Aparar(nota["Cep"]).Length > 0 ? " / Cep " + FormatadoresDanfe.FormatarCepDanfe(FormatadoresDanfe.Aparar(nota["Cep"])) : string.Empty
            };

            return string.Concat(secoes);
        }

        private static string DescricaoDoFrete(object modFrete)
        {
            // Values not listed, including a missing mode, print an empty freight label.
            switch (FormatadoresDanfe.FormatarInteiroSimples(modFrete))
            {
                case "0": return "0-REMETENTE";
                case "1": return "1-DESTINATARIO";
                case "2": return "2-TERCEIROS";
                case "3": return "3-PROPRIO/REMETENTE";
                case "4": return "4-PROPRIO/DESTINATARIO";
                case "9": return "9-SEM FRETE";
                default: return string.Empty;
            }
        }

        private string MontarInformacoesComplementares(Dictionary<string, object> nota, out string semTotalizadores)
        {
            // A newline is always placed between InfCpl and InfAdFisco, even when either is empty;
            // each part is trimmed only at its end.
            var infcpl = (nota["InfCpl"] as string ?? string.Empty).TrimEnd() + "\n" + (nota["InfAdFisco"] as string ?? string.Empty).TrimEnd();
            // "#-#" separators become line breaks and carriage returns are dropped, so the report
            // sees only "\n" line endings.
            infcpl = infcpl.Replace("#-#", "\n").Replace("\r", string.Empty);
            // Without the Multiline option, ^ matches only the start of the text, so only leading
            // blank lines are removed. For example, an empty InfCpl loses its leading "\n", while
            // blank lines in the middle stay.
            infcpl = Regex.Replace(infcpl, @"^(?:[ \t]*\n)+", string.Empty);

            // Text made only of newlines counts as empty. The same string is both returned and
            // placed in semTotalizadores, so both outputs are equal before any totals are added.
            semTotalizadores = infcpl.Trim('\n').Length == 0 ? string.Empty : infcpl;
            return semTotalizadores;
        }

        private string AcrescentarTotalizadoresDeIcms(string infcpl)
        {
            // Reads up to five rate/base/value groups from the note table; the first group is
            // aliased to Alq1, Base1 and Val1 so the loop can name it.
            var dados = ExecutarSQL.DictAsObject("SELECT AlqIcm AS Alq1, BaseIcm AS Base1, ValIcm AS Val1, AlqIcm2, BaseIcm2, ValIcm2, AlqIcm3, BaseIcm3, ValIcm3, AlqIcm4, BaseIcm4, ValIcm4, AlqIcm5, BaseIcm5, ValIcm5 FROM " + ConsultasDanfeNt2026010.TabelaDaNota(NotaDeSaida) + " WHERE NumOrd = @numOrd", dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));
            if (dados.Count == 0)
            {
                return infcpl;
            }

            var l = dados[0];
            var adicional = new StringBuilder();

            // Only groups with a positive rate are printed, three lines each: rates 12 and 0 in
            // groups 1 and 2 give ALQICM1, BASEICM1 and VALICM1 lines only.
            for (int i = 1; i <= 5; i++)
            {
                var aliq = i == 1 ? "Alq1" : "AlqIcm" + i;
                var @base = i == 1 ? "Base1" : "BaseIcm" + i;
                var valor = i == 1 ? "Val1" : "ValIcm" + i;
                if ((FormatadoresDanfe.DecimalOuNulo(l[aliq]) ?? 0) > 0)
                {
                    adicional.Append("ALQICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[aliq]) + "\n");
                    adicional.Append("BASEICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[@base]) + "\n");
                    adicional.Append("VALICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[valor]) + "\n");
                }
            }

            // With no printable group the text is returned unchanged, so no stray newline is
            // added.
            if (adicional.Length == 0)
            {
                return infcpl;
            }

            // A newline separates the existing text from the totals only when that text has
            // content; each totals line already ends with "\n".
            return (infcpl.Trim('\n').Length > 0 ? infcpl + "\n" : string.Empty) + adicional;
        }

        private string MontarDuplicatas()
        {
            // Earliest due dates come first, with at most LimiteDeDuplicatas entries joined by " |
            // "; no rows gives an empty string.
            var duplicatas = ExecutarSQL.DictAsObject($"SELECT TOP {LimiteDeDuplicatas} NDupDanfe FROM DadosCobrancaNFE WHERE NumOrd = @numOrd ORDER BY DVenc", dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));
            return string.Join(" | ", duplicatas.Select(l => FormatadoresDanfe.Aparar(l["NDupDanfe"])));
        }

        private string MontarQuadroPagamento()
        {
            // Amounts are summed per payment type name, and rows with tPag '90' are excluded; the
            // inner join also drops payment codes that have no TipoPagamento row.
            var pagamentos = ExecutarSQL.DictAsObject(@"SELECT t.TipoPagamento, SUM(d.vPag) AS vPag FROM DadosPagamentoNFe d
               INNER JOIN TipoPagamento t ON t.tPag = d.tPag
               WHERE d.NumOrd = @numOrd AND d.tPag <> '90' GROUP BY t.TipoPagamento", dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));

            // Entries read "type - R$ value" and are joined by " | "; no payment rows gives an
            // empty string, which hides the payment box.
            return string.Join(" | ", pagamentos.Select(l => FormatadoresDanfe.Aparar(l["TipoPagamento"]) + " - R$ " + FormatadoresDanfe.FormatarNumero(l["vPag"])));
        }

        private string ObterFormaDePagamento(int empresaOid)
        {
            List<Dictionary<string, object>> formas;

            // Outgoing notes take the name of the condition item when CondPag is above 7. Incoming
            // notes follow the origin document to the payables and take the payment-form item's
            // name.
            if (NotaDeSaida)
            {
                formas = ExecutarSQL.DictAsObject(
                    "SELECT i.Nome FROM NFSaidaCad nf INNER JOIN Item i ON nf.CondPag = i.Oid WHERE nf.NumOrd = @numOrd AND nf.CondPag > 7", dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));
            }
            else
            {
                // When the revenda TPO parameter is set, payables with that TPO are excluded
                // through a bound parameter; when it is blank, no filter is added.
                var tpoComissaoRevenda = ObterParametroTexto(Enterprise.Utils.Parametros.SistemaVendas.Empresa.TPO_COMISSAO_REVENDA, empresaOid).Trim();
                var parametros = ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem);
                var filtroRevenda = string.Empty;
                if (tpoComissaoRevenda.Length > 0)
                {
                    filtroRevenda = " AND c.RTpo <> @tpoRevenda";
                    parametros.Add(ParametroSQL.Criar("@tpoRevenda", tpoComissaoRevenda));
                }

                formas = ExecutarSQL.DictAsObject(
                    @"SELECT i.Nome FROM NFEntraCad nf
                   INNER JOIN ContaaPagar_r c ON nf.OidDocDeOrigem = c.rDocDeOrigem
                   INNER JOIN Item i ON c.rFormaDePagar = i.Oid
                   WHERE nf.NumOrd = @numOrd" + filtroRevenda, dbContext, parametros);
            }

            // Only the first row is used, in whatever order the database returns it; no row gives
            // an empty result.
            return formas.Count > 0 ? FormatadoresDanfe.Aparar(formas[0]["Nome"]) : string.Empty;
        }

        private string ObterMarcaDoVolume()
        {
            // Only the first volume row by Item counts; a note without volume rows gets an empty
            // brand.
            var volumes = ExecutarSQL.DictAsObject("SELECT TOP 1 Marca FROM CarVoluFat WHERE NumOrd = @numOrd ORDER BY Item", dbContext, ConsultasDanfeNt2026010.ParametrosDaNota(numeroOrdem));
            return volumes.Count > 0 ? FormatadoresDanfe.Aparar(volumes[0]["Marca"]) : string.Empty;
        }

        private byte[] ObterLogotipo(string caminhoNaNota)
        {
            try
            {
                // Any exception while checking or reading the file falls through to the options
                // logo.
                if (caminhoNaNota.Length > 0 && File.Exists(caminhoNaNota))
                {
                    return File.ReadAllBytes(caminhoNaNota);
                }
            }
            catch (Exception)
            {
                // O servidor nunca pode ficar sem logotipo por causa de um caminho inválido.
            }

            // May be null; MontarParametros checks for null and zero length before using it.
            return opcoes.Logotipo;
        }

        /// <summary>Lê uma imagem de assets embarcada no assembly e a devolve em Base64 (string.Empty se o recurso não existir).</summary>
        internal static string ImagemEmbarcadaEmBase64(string nomeDoRecurso)
        {
            // The lookup uses this class's assembly, so the images must be embedded there under
            // exactly these names.
            using (var recurso = typeof(DanfeNt2026010DataSetBase).Assembly.GetManifestResourceStream(nomeDoRecurso))
            {
                if (recurso == null)
                {
                    return string.Empty;
                }

                using (var memoria = new MemoryStream())
                {
                    recurso.CopyTo(memoria);
                    return Convert.ToBase64String(memoria.ToArray());
                }
            }
        }

        private static string LerArquivoEmBase64(string caminho)
        {
            try
            {
                // A blank path, a missing file or a read error all produce an empty string.
                return !string.IsNullOrWhiteSpace(caminho) && File.Exists(caminho)
                    ? Convert.ToBase64String(File.ReadAllBytes(caminho))
                    : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Texto de CST/CSOSN do item: usa o CSOSN quando ele estiver preenchido e monta CST como
        /// origem+situação tributária quando não estiver.
        /// </summary>
        protected static string CstDanfeDoItem(Dictionary<string, object> linhaSql)
        {
            var csosn = FormatadoresDanfe.Aparar(linhaSql["CSOSN"]);
            if (csosn.Length > 0)
            {
                return csosn;
            }

            // When CSOSN is blank, the CST is left-padded to two characters after the origin:
            // origin "0" and CST "5" give "005".
            return FormatadoresDanfe.FormatarInteiroSimples(linhaSql["Orig"]) + FormatadoresDanfe.FormatarInteiroSimples(linhaSql["CST"]).PadLeft(2, '0');
        }

        /// <summary>
        /// Informação adicional do item, com os separadores gravados pelo sistema restaurados para quebra
        /// de linha.
        /// </summary>
        protected static string InformacaoAdicionalDoItem(Dictionary<string, object> linhaSql)
        {
            // Trimmed after replacement, so text made only of separators becomes empty.
            return (linhaSql["infadprod"] as string ?? string.Empty).Replace("#-#", "\n").Replace("\r", string.Empty).Trim();
        }

        /// <summary>
        /// Turns one SQL item row into a report row; text fields that reach the report are
        /// sanitized for CP-1252 here because item values do not go through P.
        /// </summary>
        private Dictionary<string, object> MontarItem(Dictionary<string, object> l)
        {
            var codigo = FormatadoresDanfe.Aparar(l["CProd"]);
            var descricao = FormatadoresDanfe.Aparar(l["xProd"]);
            var informacaoAdicional = InformacaoAdicionalDoItem(l);
            var unidadeComercial = FormatadoresDanfe.Aparar(l["uCom"]);
            var unidadeTributavel = FormatadoresDanfe.Aparar(l["uTrib"]);
            // Units are compared ordinally, so "UN" and "un" count as different and the taxable
            // unit is shown.
            var exibirTributavel = !string.Equals(unidadeTributavel, unidadeComercial, StringComparison.Ordinal);
            // Taxable quantity and unit price appear only when the taxable unit is filled, differs
            // from the commercial unit, and per-item discount is off.
            var exibirColunasDaBaseTributavel = unidadeTributavel.Length > 0 && exibirTributavel && !DescontoPorItemAtivo;

            var csosn = FormatadoresDanfe.Aparar(l["CSOSN"]);
            var cstCsosn = CstDanfeDoItem(l);
            // Without per-item discount, a filled CSOSN is prefixed with the origin (origin "0"
            // and CSOSN "102" give "0102"); with per-item discount, the plain CstDanfeDoItem text
            // is used.
            var cstDanfeCsosn = DescontoPorItemAtivo ? cstCsosn
                : (csosn.Length > 0
                    ? FormatadoresDanfe.FormatarInteiroSimples(l["Orig"]) + csosn
                    : cstCsosn);
            var valorDoProduto = FormatadoresDanfe.DecimalOuNulo(l["VProd"]) ?? 0;
            var valorDeDesconto = FormatadoresDanfe.DecimalOuNulo(l["VDesc"]) ?? 0;

            // Unidade shows "commercial taxable" when the units differ and per-item discount is
            // off, for example "CX UN". With per-item discount, ValorDesconto uses unit-price
            // places and ValorTotal is product minus discount (100.00 minus 15.00 gives 85.00);
            // otherwise ValorDesconto is empty and ValorTotal is VProd.
            var itemDoJson = new Dictionary<string, object>()
            {
                ["CodigoProduto"] = FormatadoresDanfe.SanitizarParaCp1252(codigo),
                ["Descricao"] = FormatadoresDanfe.SanitizarParaCp1252(descricao + (informacaoAdicional.Length > 0 ? " " : string.Empty) + informacaoAdicional),
                ["DescricaoDoProduto"] = FormatadoresDanfe.SanitizarParaCp1252(descricao),
                ["InformacaoAdicional"] = FormatadoresDanfe.SanitizarParaCp1252(informacaoAdicional),
                ["Ncm"] = FormatadoresDanfe.Aparar(l["NCM"]),
                ["Cfop"] = FormatadoresDanfe.FormatarInteiroSimples(l["Cfop"]),
                ["CstCsosn"] = cstDanfeCsosn,
                ["Unidade"] = FormatadoresDanfe.SanitizarParaCp1252(exibirTributavel && !DescontoPorItemAtivo ? (unidadeComercial + " " + unidadeTributavel).Trim() : unidadeComercial),
                ["Quantidade"] = FormatadoresDanfe.FormatarNumero(l["qCom"], CasasQuantidade),
                ["QuantidadeTributavel"] = exibirColunasDaBaseTributavel ? FormatadoresDanfe.FormatarNumero(l["qTrib"], CasasQuantidade) : string.Empty,
                ["ValorUnitario"] = FormatadoresDanfe.FormatarNumero(l["vUnCom"], CasasValorUnitario),
                ["ValorUnitarioTributavel"] = exibirColunasDaBaseTributavel ? FormatadoresDanfe.FormatarNumero(l["vUnTrib"], CasasValorUnitario) : string.Empty,
                ["ValorDesconto"] = DescontoPorItemAtivo ? FormatadoresDanfe.FormatarNumero(valorDeDesconto, CasasValorUnitario) : string.Empty,
                ["ValorTotal"] = FormatadoresDanfe.FormatarNumero(DescontoPorItemAtivo ? (valorDoProduto - valorDeDesconto) : valorDoProduto),
                ["BaseIcms"] = FormatadoresDanfe.FormatarNumero(l["Vbc"]),
                ["ValorIcms"] = FormatadoresDanfe.FormatarNumero(l["VICMS"]),
                ["ValorIpi"] = FormatadoresDanfe.FormatarNumero(l["Vipi"]),
                ["AliquotaIcms"] = FormatadoresDanfe.FormatarNumero(l["Picms"]),
                ["AliquotaIpi"] = FormatadoresDanfe.FormatarNumero(l["Pipi"]),
                ["BaseIcmsSt"] = FormatadoresDanfe.FormatarNumero(l["Vbcst"]),
                ["ValorIcmsSt"] = FormatadoresDanfe.FormatarNumero(l["VICMSST"])
            };

            // Reform fields are added before CompletarItem, so the subclass can read and overwrite
            // them.
            AcrescentarTributosDaReforma(itemDoJson, l);

            CompletarItem(itemDoJson, l);
            return itemDoJson;
        }

        /// <summary>
        /// Preenche no item os campos de IBS/CBS e o NCM concatenado com a classificação tributária.
        /// </summary>
        private static void AcrescentarTributosDaReforma(Dictionary<string, object> item, Dictionary<string, object> l)
        {
            // A null or DBNull NumOrdTributos means the item has no tributes row; every reform
            // amount and rate then prints 0, and the classification is empty.
            var temTributos = !(l["NumOrdTributos"] is null) && !(l["NumOrdTributos"] is DBNull);

            static string Valor(Dictionary<string, object> linhaSql, string coluna, bool temTributos)
            {
                return FormatadoresDanfe.FormatarNumero(temTributos ? (FormatadoresDanfe.DecimalOuNulo(linhaSql[coluna]) ?? 0) : 0);
            }

            static string Aliquota(Dictionary<string, object> linhaSql, string efetiva, string vigente, bool temTributos)
            {
                // AliquotaDoTributo chooses between the effective and current rate columns; a null
                // result prints 0.
                return FormatadoresDanfe.FormatarNumero(temTributos ? (FormatadoresDanfeNt2026010.AliquotaDoTributo(FormatadoresDanfe.DecimalOuNulo(linhaSql[efetiva]), FormatadoresDanfe.DecimalOuNulo(linhaSql[vigente])) ?? 0) : 0);
            }

            var classificacaoTributaria = temTributos ? FormatadoresDanfe.Aparar(l["cClassTribCBSIBS"]) : string.Empty;
            item["ClassificacaoTributaria"] = classificacaoTributaria;
            // The NCM is combined with the classification, which is empty when there is no
            // tributes row.
            item["NcmEClassificacao"] = FormatadoresDanfeNt2026010.TextoNcmEClassificacao(FormatadoresDanfe.Aparar(l["NCM"]), classificacaoTributaria);
            // BaseIpi comes from the item row itself and does not depend on the tributes row.
            item["BaseIpi"] = FormatadoresDanfe.FormatarNumero(l["VBCIPI"]);
            item["BaseIbsCbs"] = Valor(l, "vBCCBSIBS", temTributos);
            item["BaseIs"] = Valor(l, "vBCIS", temTributos);
            item["AliquotaCbs"] = Aliquota(l, "pAliqEfetCBS", "pCBS", temTributos);
            item["AliquotaIbsUf"] = Aliquota(l, "pAliqEfetUF", "pIBSUF", temTributos);
            item["AliquotaIbsMunicipio"] = Aliquota(l, "pAliqEfetMun", "pIBSMun", temTributos);
            // The IS rate is read directly from pIS, with no effective-rate alternative.
            item["AliquotaIs"] = Valor(l, "pIS", temTributos);
            item["ValorCbs"] = Valor(l, "vCBS", temTributos);
            item["ValorIbsUf"] = Valor(l, "vIBSUF", temTributos);
            item["ValorIbsMunicipio"] = Valor(l, "vIBSMun", temTributos);
            item["ValorIs"] = Valor(l, "vIS", temTributos);
        }

        // --------------------------------------------------------------------
        // Utilitários de leitura de parâmetros do sistema
        // --------------------------------------------------------------------
        private static bool EhSim(string valor)
        {
            // Null or whitespace counts as no; " s " counts as yes.
            return string.Equals((valor ?? string.Empty).Trim(), "S", StringComparison.OrdinalIgnoreCase);
        }

        private string ObterParametroTexto(string nomeInterno, int oidItem)
        {
            return LeitorDeParametrosDanfe.LerTexto(nomeInterno, oidItem, dbContext);
        }

        private bool AditivoExiste(int oidItem, int definicao, int valor)
        {
            // An oid of 0 or less returns false without a query; otherwise the result is true when
            // any Aditivo row matches the item, the definition and the numeric value.
            return oidItem <= 0 ? default : ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM Aditivo WHERE RItem = @i AND RDefinicao = @d AND NValor = @v", dbContext, new List<ParametroSQL>()
            {
                ParametroSQL.Criar("@i", oidItem),ParametroSQL.Criar("@d", definicao),ParametroSQL.Criar("@v", valor),
            });
        }

        private string ObterTextoDoAditivo(int oidItem, int definicao)
        {
            // When there are several rows, the one with the highest Oid wins; no row gives empty
            // text.
            var dados = ExecutarSQL.DictAsObject("SELECT TOP 1 SValor FROM Aditivo WHERE RItem = @i AND RDefinicao = @d ORDER BY Oid DESC", dbContext, new List<ParametroSQL>()
            {
                ParametroSQL.Criar("@i", oidItem), ParametroSQL.Criar("@d", definicao),
            });
            return dados.Count > 0 ? FormatadoresDanfe.Aparar(dados[0]["SValor"]) : string.Empty;
        }

        private bool TpoLigado(string tpo, int definicao)
        {
            // A blank TPO means the switch is off, with no lookup.
            if (tpo.Length == 0)
            {
                return false;
            }
            // TPO codes are compared after RTRIM on the table side; the first matching row's Oid
            // is converted to int and its aditivo text must be S.
            var oidTpo = ExecutarSQL.DictAsObject("SELECT TOP 1 Oid FROM TPO_V WHERE RTRIM(Codigo) = @t", dbContext, new List<ParametroSQL>() { ParametroSQL.Criar("@t", tpo) });
            return oidTpo.Count == 0 ? false : EhSim(ObterTextoDoAditivo(Convert.ToInt32(oidTpo[0]["Oid"]), definicao));
        }

        public override string ToJson()
        {
            // Values are copied as strings under "parametros", items go under "dados", and
            // "subdatasets" is always an empty object.
            var parametros = new JObject();
            foreach (var par in _parametros)
            {
                parametros[par.Key] = par.Value;
            }

            var resultado = new JObject()
            {
                ["parametros"] = parametros,
                ["dados"] = JArray.FromObject(_itens),
                ["subdatasets"] = new JObject()
            };

            // Produces compact JSON without indentation.
            return resultado.ToString(Formatting.None);
        }

        /// <summary>
        /// O DANFE completo usa apenas entrada JSON.
        /// </summary>
        public override string ToXml()
        {
            throw new NotSupportedException("O DANFE completo usa entrada JSON (queryString language=json).");
        }

        public override Dictionary<string, string> ObterParametros()
        {
            // Returns a copy, so callers can change it without touching the stored parameters.
            return new Dictionary<string, string>(_parametros);
        }
    }
}
