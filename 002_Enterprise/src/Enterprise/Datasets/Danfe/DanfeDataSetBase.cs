/*
 * Builds the data for printing a DANFE from one note, identified by its order number, and returns
 * it as a flat set of named text parameters plus a list of item rows. `_Carregar` first decides
 * whether the note is outgoing, because that choice picks the note, complement and item tables. It
 * then runs the note query and the item query. `MontarParametros` fills the parameter dictionary
 * from the note row, from company and branch parameters, from Aditivo flags and from several side
 * queries. Each SQL item row is then mapped by `MontarItem`. Subclasses shape the result through
 * the `CompletarParametros`, `CompletarItem` and `OrganizarItens` hooks and the
 * `DescontoPorItemAtivo` switch, and `ToJson` serializes both collections.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Enterprise.Datasets.Danfe
{
    public abstract class DanfeDataSetBase : Dataset<DanfeDataSetBase>
    {
        /// <summary>
        /// A TpEmis equal to this value makes `MontarParametros` build the FSDA code with
        /// `MontarCodigoFsda`; any other value leaves that code empty.
        /// </summary>
        public const int TipoEmissaoFsda = 5;

        /// <summary>
        /// Definition and value codes that are matched against Aditivo rows by `AditivoExiste` and
        /// `ObterTextoDoAditivo`; they are used only as lookup keys here.
        /// </summary>
        private const int DefinicaoDadosDanfe = 33502;
        private const int ValorExcluiQuadroFormaPagar = 33602;
        private const int ValorExcluiQuadroIss = 33601;
        private const int ValorTotalDeIcms = 34572;
        private const int DefinicaoFormaDePagar = 33572;
        private const int ValorExcluiFormaPagamento = 34720;
        private const int DefinicaoDoUsuarioCopia = 37841;
        private const int DefinicaoDoTpoTransferenciaDeCredito = 37839;
        /// <summary>
        /// Caps the duplicate query with TOP, so at most 60 installment numbers reach the
        /// Duplicatas parameter.
        /// </summary>
        private const int LimiteDeDuplicatas = 60;
        /// <summary>
        /// Applied in SQL with LEFT, so product descriptions longer than 254 characters are cut
        /// before any formatting.
        /// </summary>
        private const int LimiteDeCaracteresDaDescricaoDoProduto = 254;
        /// <summary>
        /// Only a cleaned key of exactly 44 characters is passed to the grouped DANFE formatter;
        /// keys of any other length are printed as they are.
        /// </summary>
        private const int TamanhoDaChaveDeAcesso = 44;
        /// <summary>
        /// If any item code is longer than 5 characters, the wide code column is requested through
        /// ColunaCodigoLarga.
        /// </summary>
        private const int LimiteDaColunaDeCodigoEstreita = 5;
        /// <summary>
        /// Zero-padding widths for the back block, for example note 123 and series 1 become
        /// "000123/001".
        /// </summary>
        private const int DigitosDoNumeroDaNotaNoVerso = 6;
        private const int DigitosDaSerieNoVerso = 3;
        /// <summary>
        /// A TpNF equal to 1 is printed as TipoOperacao "1"; every other value, null included,
        /// becomes "2".
        /// </summary>
        private const int TpNfSaida = 1;
        /// <summary>
        /// Manifest resource names read by `ImagemEmbarcadaEmBase64`; a missing resource yields an
        /// empty image string.
        /// </summary>
        private const string RecursoMarcaCopia = "Enterprise.Datasets.Danfe.Recursos.MarcaCopia.png";
        private const string RecursoMarcaSemValorFiscal = "Enterprise.Datasets.Danfe.Recursos.MarcaSemValorFiscal.png";

        protected readonly int numeroOrdem;
        protected readonly int filialOid;
        protected readonly DanfeOpcoes opcoes;

        /// <summary>
        /// Parameter names are compared case-sensitively, so "Serie" and "serie" would be separate
        /// entries.
        /// </summary>
        private readonly Dictionary<string, string> _parametros = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<Dictionary<string, object>> _itens = new List<Dictionary<string, object>>();

        /// <summary>
        /// The base dataset gets nulls for its other arguments. A null options object is replaced
        /// by defaults, so later code can read `opcoes` without null checks.
        /// </summary>
        protected DanfeDataSetBase(EnterpriseDBContext dbContext, int numeroOrdem, int filialOid, DanfeOpcoes opcoes)
            : base(dbContext, null, null, null)
        {
            this.dbContext = dbContext;
            this.numeroOrdem = numeroOrdem;
            this.filialOid = filialOid;
            this.opcoes = opcoes ?? new DanfeOpcoes();
            CodigoMenuAcesso = "";
            SerializarFormato = FormatoSerializacao.Json;
        }

        /// <summary>
        /// Read-only view of the parameters; `ObterParametros` hands out a copy instead.
        /// </summary>
        public IReadOnlyDictionary<string, string> ParametrosDoDanfe => _parametros;

        public IReadOnlyList<Dictionary<string, object>> Itens => _itens;

        /// <summary>
        /// Counted even when the note query returns no row.
        /// </summary>
        public int QuantidadeItensDaNota { get; private set; }

        public bool TemDadosDeDanfe { get; private set; }

        public bool NotaDeSaida { get; private set; }

        /// <summary>
        /// Decimal places for unit values and quantities, forced into the range 1 to 4.
        /// </summary>
        protected int CasasValorUnitario => NormalizarCasasDecimais(opcoes.CasasDecimaisValorUnitario);

        protected int CasasQuantidade => NormalizarCasasDecimais(opcoes.CasasDecimaisQuantidade);

        /// <summary>
        /// Values 1 to 4 pass through; anything else becomes 4, for example 0 gives 4, 6 gives 4
        /// and 2 stays 2.
        /// </summary>
        private static int NormalizarCasasDecimais(int casas) => (casas > 0 && casas <= 4) ? casas : 4;

        /// <summary>
        /// When a subclass turns this on, items show net totals and the discount column, hide
        /// taxable quantity and unit, and use the bare CSOSN.
        /// </summary>
        protected virtual bool DescontoPorItemAtivo => false;

        /// <summary>
        /// Runs last in `MontarParametros`, so values a subclass writes through P replace base
        /// values with the same name.
        /// </summary>
        protected virtual void CompletarParametros(Dictionary<string, object> nota) { }

        /// <summary>
        /// Called for each item after the base keys are set, with the raw SQL row, so a subclass
        /// can add or overwrite keys.
        /// </summary>
        protected virtual void CompletarItem(Dictionary<string, object> itemDoJson, Dictionary<string, object> linhaSql) { }

        /// <summary>
        /// Receives the mapped items in SQL order and returns the list that is stored; the default
        /// keeps the order.
        /// </summary>
        protected virtual List<Dictionary<string, object>> OrganizarItens(List<Dictionary<string, object>> itens) => itens;

        /// <summary>
        /// No validation runs here; loading always proceeds.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Filters and parameters are not used by this dataset; everything comes from the order
        /// number and the options.
        /// </summary>
        protected override void _InicializaFiltros() { }

        protected override void _InicializaParametros() { }

        /// <summary>
        /// Both collections are cleared first so that loading again on the same instance does not
        /// add to earlier results.
        /// </summary>
        public override ResultadoOperacao<DanfeDataSetBase> _Carregar()
        {
            _parametros.Clear();
            _itens.Clear();

            // Must be set before any SQL is built, because the note, complement and item table
            // names, CondPag, payment form and ICMS totals all depend on it.
            NotaDeSaida = ConsultasDanfe.NotaEhDeSaida(dbContext, numeroOrdem);
            // An unknown branch gives 0, and `AditivoExiste` treats 0 as "no Aditivo", so those
            // options fall back to their defaults.
            int empresaOid = dbContext.Filiais.Where(p => p.Oid == filialOid).Select(p => p.EmpresaOid).FirstOrDefault();

            // The note query uses inner joins, so a note without transport, billing complement or
            // note complement rows returns nothing here.
            var linhaNota = ExecutarSQL.DictAsObject(MontarSqlDaNota(), dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));
            TemDadosDeDanfe = linhaNota.Count > 0;
            QuantidadeItensDaNota = ConsultasDanfe.ContarItensDoDanfe(dbContext, numeroOrdem);
            // Returns success with no parameters or items; callers must check `TemDadosDeDanfe` to
            // tell an empty DANFE apart.
            if (!TemDadosDeDanfe)
                return ResultadoOperacao<DanfeDataSetBase>.Sucesso(this);

            var nota = linhaNota[0];
            var itensSql = ExecutarSQL.DictAsObject(MontarSqlDosItens(empresaOid), dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));

            // Parameters are built from the raw item rows before mapping, because MostrarCsosn and
            // ColunaCodigoLarga look at the SQL columns.
            MontarParametros(nota, itensSql, empresaOid);

            var itens = itensSql.Select(l => MontarItem(l)).ToList();

            _itens.AddRange(OrganizarItens(itens));
            // `Dados` refers to the same list that `Itens` exposes.
            Dados = _itens;
            return ResultadoOperacao<DanfeDataSetBase>.Sucesso(this);
        }

        private string MontarSqlDaNota()
        {
            string tabelaDaNota = ConsultasDanfe.TabelaDaNota(NotaDeSaida);
            string tabelaDoComplemento = ConsultasDanfe.TabelaDoComplementoDaNota(NotaDeSaida);
            // A condicao de pagamento so e lida para saida; na entrada a expressao vira a constante 0
            string condicaoDePagamento = NotaDeSaida ? "nf.CondPag" : "0";
            // This value is put into the SQL text as a literal; the OUTER APPLY takes at most one
            // local row of this type, so the note row is not multiplied.
            const string filtroDoEnderecoDeEntrega = "E";
            // `@numOrd` is bound by `ConsultasDanfe.ParametrosDaNota`; only the table names and
            // the CondPag expression are built into the text.
            return $@"
        SELECT d.NumOrd, d.nNF, d.Serie, d.TpNF, d.TpEmis, d.FinNFe, d.xNome, d.xFan, d.IE, d.IEst, d.CNPJ, d.Fone,
               d.InfCanhoto, d.Natop, d.InfCpl, d.InfAdFisco, d.xLgr, d.Nro, d.xCpl, d.xBairro, d.xMun, d.UF, d.Cep, d.cMun,
               d.vNF, d.vBC, d.vICMS, d.vBCST, d.vST, d.vProd, d.vFrete, d.vSeg, d.vDesc, d.vOutro, d.vIPI,
               d.CnpjD, d.xNomeD, d.FoneD, d.xLgrD, d.xCplD, d.NroD, d.xBairroD, d.xMunD, d.CepD, d.UFD, d.IED,
               d.dSaiEnt, d.hSaiEnt, d.dEmi, d.LogoDanfe,
               dt.ModFrete, dt.Cnpj AS Cnpjt, dt.Cpf AS Cpft, dt.xNome AS xNomet, dt.Ie AS Iet, dt.xEnder AS Enderecot,
               dt.xMun AS xMunt, dt.Placa, dt.Uf AS Uft, dt.UfPlaca, dt.RNtc, dt.QVol, dt.Esp, dt.Marca AS MarcaT, dt.NVol,
               dt.Pesol, dt.Pesob,
               cl.ImpDtSai, cl.Observ,
               cp.ChavedeAcessoNfe, cp.NumeroProtocolo, cp.FlagEmitContingencia, cp.ReciboDpec, cp.DhProtocolo, cp.DhReciboDpec,
               nf.Filial, nf.Tpo, nf.NumPed, {condicaoDePagamento} AS CondPag,
               l.CNPJ AS CnpjLocal, l.XLgr AS XLgrL, l.Nro AS NroL, l.XCpl AS XCplL, l.XBairro AS XBairroL, l.XMun AS XMunL, l.UF AS UFL
        FROM DadosNotaNFE d
            INNER JOIN DadosTransporteNFE dt ON d.NumOrd = dt.NumOrd
            INNER JOIN ComplNfFat cl ON d.NumOrd = cl.NumOrd
            INNER JOIN {tabelaDaNota} nf ON d.NumOrd = nf.NumOrd
            INNER JOIN {tabelaDoComplemento} cp ON nf.NumOrd = cp.NumOrd
            OUTER APPLY (SELECT TOP 1 CNPJ, XLgr, Nro, XCpl, XBairro, XMun, UF FROM DadosLocalNFE
                          WHERE NumOrd = d.NumOrd AND TipoLocal = '{filtroDoEnderecoDeEntrega}') l
        WHERE d.NumOrd = @numOrd";
        }

        private string MontarSqlDosItens(int empresaOid)
        {
            // The company ordering parameter is trimmed and upper-cased before `ConsultasDanfe`
            // turns it into a column reference.
            string ordenacaoPorParametro = ObterParametroTexto(Parametros.SistemaVendas.Empresa.ORDENACAO_ITEM_NF, empresaOid).Trim().ToUpperInvariant();
            string colunaDeOrdenacao = ConsultasDanfe.ColunaDeOrdenacaoDosItens(ordenacaoPorParametro, "d", "itf");
            string tabelaDosItens = ConsultasDanfe.TabelaDosItensDaNota(NotaDeSaida);
            // Items join their note-item table on number, with Item cast to int; the LEFT JOIN
            // keeps items that have no branch stock row, and their Localiz is null.
            return $@"
            SELECT d.NumOrd, d.nItem, d.CProd, LEFT(d.xProd, {LimiteDeCaracteresDaDescricaoDoProduto}) AS xProd, d.CSOSN, d.infadprod, d.NCM, d.Orig, d.Cfop, d.uCom, d.qCom,
                   d.vUnCom, d.VProd, d.VDesc, d.CST, d.Vbc, d.VICMS, d.Vipi, d.Picms, d.Pipi, d.Vbcst, d.VICMSST, itf.Localiz,
                   d.uTrib, d.qTrib, d.vUnTrib
            FROM DadosItemNFE d
                INNER JOIN {tabelaDosItens} itnf ON d.NumOrd = itnf.NumOrd AND d.nItem = CAST(itnf.Item AS int)
                LEFT JOIN ItemFilEst itf ON itnf.CodPro = itf.CodPro AND itnf.Filial = itf.Filial
            WHERE d.NumOrd = @numOrd
            ORDER BY {colunaDeOrdenacao}{(colunaDeOrdenacao == "d.nItem" ? string.Empty : ", d.nItem")}";
        }

        /// <summary>
        /// Flags are passed to the report as "S" or "N".
        /// </summary>
        protected static string SimNao(bool valor) => valor ? "S" : "N";

        /// <summary>Parametro que decide se os dados adicionais de reimpressao sao impressos — default nao.</summary>
        protected bool ImprimirReimpressaoDadosAdicionais()
        {
            // Read for the branch (`filialOid`), unlike most options, which are read for the
            // company.
            return EhSim(ObterParametroTexto("IMPRIMIR_REIMPRESSAO_DADOS_ADICIONAIS_DANFE", filialOid));
        }

        /// <summary>
        /// Null becomes empty and the text is sanitized to CP1252; writing a name again replaces
        /// the earlier value.
        /// </summary>
        protected void P(string nome, string valor)
            => _parametros[nome] = FormatadoresDanfe.SanitizarParaCp1252(valor ?? string.Empty);

        private void MontarParametros(Dictionary<string, object> nota, List<Dictionary<string, object>> itensSql, int empresaOid)
        {
            // An empty Origem means a direct print; only then can the copy mark and the reprint
            // label appear.
            string origem = (opcoes.Origem ?? string.Empty).Trim();

            // Missing numeric columns count as 0, so a note with no contingency flag is handled
            // like flag 0.
            decimal flag = FormatadoresDanfe.DecimalOuNulo(nota["FlagEmitContingencia"]) ?? decimal.Zero;
            decimal tpEmis = FormatadoresDanfe.DecimalOuNulo(nota["TpEmis"]) ?? decimal.Zero;
            decimal finNFe = FormatadoresDanfe.DecimalOuNulo(nota["FinNFe"]) ?? decimal.Zero;
            string tpo = FormatadoresDanfe.Aparar(nota["Tpo"]);

            string imprimirDtSaida = FormatadoresDanfe.Aparar(nota["ImpDtSai"]);
            // The exit date is shown when ImpDtSai is blank or "S"; any other value, such as "N",
            // hides it.
            bool exibeDtSaida = imprimirDtSaida.Length == 0 || imprimirDtSaida == "S";

            // The fatura and ISS boxes are shown unless the company has the matching exclusion
            // Aditivo, while the ICMS totals are added only when their Aditivo exists.
            bool exibeQuadroFatura = !AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorExcluiQuadroFormaPagar);
            bool exibeQuadroIss = !AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorExcluiQuadroIss);
            bool exibeTotalizadoresDeIcms = AditivoExiste(empresaOid, DefinicaoDadosDanfe, ValorTotalDeIcms);
            // Credit-transfer handling needs FinNFe 3 and a TPO whose Aditivo text is "S"; it
            // blanks volume quantity and both weights.
            bool transferenciaDeCredito = finNFe == 3 && TpoLigado(tpo, DefinicaoDoTpoTransferenciaDeCredito);
            bool ocultarLogotipo = EhSim(ObterParametroTexto(Parametros.NucleoComercial.Empresa.OCULTAR_LOGOTIPO_DANFE, empresaOid));
            bool imprimirReimpressaoDadosAdicionais = EhSim(ObterParametroTexto("IMPRIMIR_REIMPRESSAO_DADOS_ADICIONAIS_DANFE", filialOid));

            // The copy mark needs a direct print, a positive user id and the user's latest Aditivo
            // text for that definition equal to "S".
            bool marcaDeCopia = origem == "" && opcoes.UsuarioOid > 0
                                && EhSim(ObterTextoDoAditivo(opcoes.UsuarioOid, DefinicaoDoUsuarioCopia));

            // The homologation warning applies only to outgoing notes with a complement row and an
            // NF-e history entry that matches the LIKE pattern.
            bool avisoDeHomologacao = NotaDeSaida && numeroOrdem > 7
                && dbContext.ComplementosNotaFiscalSaida.AsNoTracking().Any(c => c.NumeroOrdem == numeroOrdem)
                && dbContext.HistoricosNfe.AsNoTracking().Any(h => h.NumeroOrdem == numeroOrdem && EF.Functions.Like(h.Historico, "%recuperado% Amb : %2%"));

            bool descontoPorItem = DescontoPorItemAtivo;

            // The key is kept for the barcode only when it is non-empty and all digits; its length
            // is not checked there.
            string chaveLimpa = FormatadoresDanfe.Aparar(nota["ChavedeAcessoNfe"]);
            bool chaveValida = chaveLimpa.Length > 0 && chaveLimpa.All(char.IsDigit);
            // For any other emission type this stays empty, which also keeps the contingency
            // barcode empty.
            string dadoFsda = tpEmis == DanfeDataSetBase.TipoEmissaoFsda ? MontarCodigoFsda(nota) : string.Empty;

            P("NumeroNota", FormatadoresDanfe.FormatarInteiroSimples(nota["nNF"]));
            P("Serie", FormatadoresDanfe.FormatarInteiroSimples(nota["Serie"]));
            // The NF-e TpNF value is converted to the "1"/"2" code the report expects.
            P("TipoOperacao", (FormatadoresDanfe.DecimalOuNulo(nota["TpNF"]) == TpNfSaida) ? "1" : "2");
            P("NaturezaOperacao", FormatadoresDanfe.Aparar(nota["Natop"]));
            P("DataEmissao", FormatadoresDanfe.FormatarData(nota["dEmi"]));
            P("HoraEmissao", FormatadoresDanfe.FormatarHora(nota["dEmi"]));
            P("DataSaida", FormatadoresDanfe.FormatarData(nota["dSaiEnt"]));
            P("HoraSaida", FormatadoresDanfe.FormatarHora(nota["dSaiEnt"]));
            P("ImprimeDataSaida", SimNao(exibeDtSaida));
            P("ChaveAcessoFormatada", chaveLimpa.Length == TamanhoDaChaveDeAcesso ? FormatadoresDanfe.FormatarChaveDanfe(chaveLimpa) : chaveLimpa);
            P("CodigoBarrasChave", chaveValida ? chaveLimpa : string.Empty);

            P("FlagContingencia", FormatadoresDanfe.FormatarInteiroSimples(flag));
            // The protocol label and field depend on the contingency flag; see `RotuloDoProtocolo`
            // and `MontarCampoProtocolo`.
            P("RotuloProtocolo", RotuloDoProtocolo(flag));
            P("DadosCampoProtocolo", MontarCampoProtocolo(nota, flag, dadoFsda));
            P("MensagemContingencia",
                flag == decimal.One ? "DANFE em contingência, impresso em decorrência de problemas técnicos" :
                flag == 3 ? "DANFE impresso em contingência - DPEC regularmente recebida pela Receita Federal do Brasil" : string.Empty);
            // The authenticity-consultation text is shown only for flags 0 and 3.
            P("ExibeConsultaAutenticidade", SimNao((flag == decimal.Zero || flag == 3)));
            // The contingency barcode is filled only for flag 1 with an all-digit FSDA code.
            P("CodigoBarrasContingencia", flag == decimal.One && dadoFsda.Length > 0 && dadoFsda.All(char.IsDigit) ? dadoFsda : string.Empty);

            P("NomeEmitente", FormatadoresDanfe.Aparar(nota["xNome"]));
            // The stub uses the company name and falls back to the trade name when the name is
            // blank.
            P("NomeEmitenteCanhoto", FormatadoresDanfe.Aparar(nota["xNome"]).Length > 0 ? FormatadoresDanfe.Aparar(nota["xNome"]) : FormatadoresDanfe.Aparar(nota["xFan"]));
            P("EnderecoEmitenteCompleto", MontarEnderecoDoEmitente(nota));
            P("Ie", FormatadoresDanfe.Aparar(nota["IE"]));
            P("IeSt", FormatadoresDanfe.Aparar(nota["IEst"]));
            P("CnpjEmitente", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CNPJ"])));

            P("NomeDestinatario", FormatadoresDanfe.Aparar(nota["xNomeD"]));
            P("CnpjDestinatario", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CnpjD"])));
            // Number and complement are added only when present, for example "Rua A, 10 - Sala 2".
            P("EnderecoDestinatario", FormatadoresDanfe.Aparar(nota["xLgrD"]) + (FormatadoresDanfe.Aparar(nota["NroD"]).Length > 0 ? ", " + FormatadoresDanfe.Aparar(nota["NroD"]) : "") + (FormatadoresDanfe.Aparar(nota["xCplD"]).Length > 0 ? " - " + FormatadoresDanfe.Aparar(nota["xCplD"]) : ""));
            P("BairroDestinatario", FormatadoresDanfe.Aparar(nota["xBairroD"]));
            P("CepDestinatario", FormatadoresDanfe.FormatarCepDanfe(FormatadoresDanfe.Aparar(nota["CepD"])));
            P("MunicipioDestinatario", FormatadoresDanfe.Aparar(nota["xMunD"]));
            P("FoneDestinatario", FormatadoresDanfe.FormatarTelefoneDoDestinatario(nota["FoneD"]));
            P("UfDestinatario", FormatadoresDanfe.Aparar(nota["UFD"]));
            P("IeDestinatario", FormatadoresDanfe.Aparar(nota["IED"]));

            string cnpjLocalEntrega = FormatadoresDanfe.Aparar(nota["CnpjLocal"]);
            P("CnpjLocalEntrega", cnpjLocalEntrega.Length > 0 ? FormatadoresDanfe.FormatarCnpjOuCpfLocalDeEntrega(cnpjLocalEntrega) : string.Empty);
            // Filled only when a delivery-place CNPJ exists. Parts are joined with spaces, and " -
            // " goes before the city and the UF only when each is present.
            P("EnderecoLocalEntrega", cnpjLocalEntrega.Length == 0 ? string.Empty : FormatadoresDanfe.Aparar(nota["XLgrL"]) + " " + FormatadoresDanfe.Aparar(nota["NroL"]) + " " + FormatadoresDanfe.Aparar(nota["XCplL"]) + " " + FormatadoresDanfe.Aparar(nota["XBairroL"]) + (FormatadoresDanfe.Aparar(nota["XMunL"]).Length == 0 ? "" : " - ") + FormatadoresDanfe.Aparar(nota["XMunL"]) + (FormatadoresDanfe.Aparar(nota["UFL"]).Length == 0 ? "" : " - ") + FormatadoresDanfe.Aparar(nota["UFL"]));

            string quadroPagamento = MontarQuadroPagamento();
            // Empty when the fatura box is hidden or the separate payment-form exclusion Aditivo
            // exists; otherwise the first payment-form name found.
            P("FormaPagamento",
                (!exibeQuadroFatura || AditivoExiste(empresaOid, DefinicaoFormaDePagar, ValorExcluiFormaPagamento))
                ? string.Empty
                : ObterFormaDePagamento(empresaOid));
            P("Duplicatas", MontarDuplicatas());
            P("QuadroPagamento", quadroPagamento);
            P("ExibeQuadroFatura", SimNao(exibeQuadroFatura));
            P("ExibeQuadroPagamento", SimNao(quadroPagamento.Length > 0));

            P("BaseCalculoIcms", FormatadoresDanfe.FormatarNumero(nota["vBC"], 2));
            P("ValorIcms", FormatadoresDanfe.FormatarNumero(nota["vICMS"], 2));
            P("BaseCalculoIcmsSt", FormatadoresDanfe.FormatarNumero(nota["vBCST"], 2));
            P("ValorIcmsSt", FormatadoresDanfe.FormatarNumero(nota["vST"], 2));
            P("ValorProdutos", FormatadoresDanfe.FormatarNumero(nota["vProd"], 2));
            P("ValorFrete", FormatadoresDanfe.FormatarNumero(nota["vFrete"], 2));
            P("ValorSeguro", FormatadoresDanfe.FormatarNumero(nota["vSeg"], 2));
            P("ValorDesconto", FormatadoresDanfe.FormatarNumero(nota["vDesc"], 2));
            P("OutrasDespesas", FormatadoresDanfe.FormatarNumero(nota["vOutro"], 2));
            P("ValorIpi", FormatadoresDanfe.FormatarNumero(nota["vIPI"], 2));
            P("ValorTotalNota", FormatadoresDanfe.FormatarNumero(nota["vNF"], 2));

            string cnpjTransportadora = FormatadoresDanfe.Aparar(nota["Cnpjt"]);
            P("NomeTransportadora", FormatadoresDanfe.Aparar(nota["xNomet"]));
            P("FretePorConta", DescricaoDoFrete(nota["ModFrete"]));
            P("Placa", FormatadoresDanfe.Aparar(nota["Placa"]));
            P("UfPlaca", FormatadoresDanfe.Aparar(nota["UfPlaca"]));
            // Prefers the carrier CNPJ, then the CPF masked as 999.999.999-99, otherwise empty.
            P("CnpjTransportadora",
                cnpjTransportadora.Length > 0 ? FormatadoresDanfe.FormatarCnpjOuCpfDanfe(cnpjTransportadora)
                : FormatadoresDanfe.Aparar(nota["Cpft"]).Length > 0 ? FormatadoresDanfe.AplicarMascara(FormatadoresDanfe.Aparar(nota["Cpft"]), "999.999.999-99")
                : string.Empty);
            P("EnderecoTransportadora", FormatadoresDanfe.Aparar(nota["Enderecot"]));
            P("MunicipioTransportadora", FormatadoresDanfe.Aparar(nota["xMunt"]));
            P("UfTransportadora", FormatadoresDanfe.Aparar(nota["Uft"]));
            P("CodigoAntt", FormatadoresDanfe.Aparar(nota["RNtc"]));
            P("IeTransportadora", FormatadoresDanfe.Aparar(nota["Iet"]));
            // With credit transfer, volume quantity and weights get a single space instead of a
            // formatted number.
            P("QuantidadeVolumes", transferenciaDeCredito ? " " : FormatadoresDanfe.FormatarInteiroSimples(nota["QVol"]));
            P("EspecieVolumes", FormatadoresDanfe.Aparar(nota["Esp"]));
            P("MarcaVolumes", ObterMarcaDoVolume());
            P("NumeracaoVolumes", FormatadoresDanfe.Aparar(nota["NVol"]));
            P("PesoBruto", transferenciaDeCredito ? " " : FormatadoresDanfe.FormatarNumero(nota["Pesob"], 3));
            P("PesoLiquido", transferenciaDeCredito ? " " : FormatadoresDanfe.FormatarNumero(nota["Pesol"], 3));

            // `segundoCampo` receives the text before the ICMS totals are added, so the reprint
            // field never contains them.
            var infcpl = MontarInformacoesComplementares(nota, out var segundoCampo);
            if (exibeTotalizadoresDeIcms)
                infcpl = AcrescentarTotalizadoresDeIcms(infcpl);
            // Exactly one of the two complementary-information fields is filled, chosen by the
            // branch reprint parameter.
            P("InformacoesComplementares", imprimirReimpressaoDadosAdicionais ? string.Empty : infcpl);
            P("InformacoesComplementares2", imprimirReimpressaoDadosAdicionais ? segundoCampo : string.Empty);
            P("InformacoesCanhoto", FormatadoresDanfe.Aparar(nota["InfCanhoto"]));
            P("Observacao", FormatadoresDanfe.Aparar(nota["Observ"]));

            P("MarcaCopia", SimNao(marcaDeCopia));
            // The reprint label needs both the branch parameter and a direct print.
            P("RotuloReimpressao", SimNao(imprimirReimpressaoDadosAdicionais && origem == ""));
            P("AvisoHomologacao", SimNao(avisoDeHomologacao));
            P("PreDanfe", SimNao(opcoes.PreDanfe));

            // Embedded images are encoded to base64 only when the copy mark or the pre-DANFE is
            // active, to keep the JSON small otherwise.
            P("ImagemMarcaCopia", marcaDeCopia ? ImagemEmbarcadaEmBase64(RecursoMarcaCopia) : string.Empty);
            P("ImagemMarcaSemValorFiscal", opcoes.PreDanfe ? ImagemEmbarcadaEmBase64(RecursoMarcaSemValorFiscal) : string.Empty);
            P("OcultarLogotipo", SimNao(ocultarLogotipo));

            // A logo file named on the note wins over the logo bytes given in the options.
            byte[] logotipo = ObterLogotipo(FormatadoresDanfe.Aparar(nota["LogoDanfe"]));
            P("TemLogotipo", SimNao(logotipo != null && logotipo.Length > 0));
            // TipoLogotipo is "2" only when a logo exists and the options type is not 1; with no
            // logo it is always "1".
            P("TipoLogotipo", (logotipo != null && logotipo.Length > 0) ? (opcoes.TipoLogotipo == 1 ? "1" : "2") : "1");
            P("Logotipo", (logotipo != null && logotipo.Length > 0) ? Convert.ToBase64String(logotipo) : string.Empty);

            // Decided from the first item row only: a non-blank CSOSN there turns the CSOSN column
            // on.
            P("MostrarCsosn", SimNao(itensSql.Count > 0 && FormatadoresDanfe.Aparar(itensSql[0]["CSOSN"]).Length > 0));
            // The wide code column is used when any item code is longer than the narrow limit;
            // with no items it stays "N".
            P("ColunaCodigoLarga", SimNao(itensSql.Count > 0 && itensSql.Max(i => FormatadoresDanfe.Aparar(i["CProd"]).Length) > LimiteDaColunaDeCodigoEstreita));

            P("ExibeIss", SimNao(exibeQuadroIss));
            P("AjusteTransfCreditoIcms", SimNao(transferenciaDeCredito));
            P("DestacarDescontoPorItem", SimNao(descontoPorItem));
            // Invariant culture keeps the dot separator, for example 1.5 gives "1.5" and 2 gives
            // "2".
            P("AjusteMargemInferiorCm", opcoes.AjusteMargemInferiorCm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));

            P("BlocoVersoNumeroNotaSerie", FormatadoresDanfe.FormatarInteiroSimples(nota["nNF"]).PadLeft(DigitosDoNumeroDaNotaNoVerso, '0') + "/" +
                                                              FormatadoresDanfe.FormatarInteiroSimples(nota["Serie"]).PadLeft(DigitosDaSerieNoVerso, '0'));
            P("BlocoVersoCnpj", FormatadoresDanfe.FormatarCnpjOuCpfDanfe(FormatadoresDanfe.Aparar(nota["CNPJ"])));
            P("BlocoVersoDataEmissao", FormatadoresDanfe.FormatarData(nota["dEmi"]));
            // Joins the branch code and trade name with "-", even when either is blank.
            P("BlocoVersoFilial", FormatadoresDanfe.Aparar(nota["Filial"]) + "-" + FormatadoresDanfe.Aparar(nota["xFan"]));
            // A blank, missing or unreadable back image path gives an empty string.
            P("ImagemVerso", LerArquivoEmBase64(opcoes.CaminhoImagemVerso));

            // Called last so subclass values take precedence over anything set above.
            CompletarParametros(nota);
        }

        private static string RotuloDoProtocolo(decimal flag)
        {
            if (flag == 1) return "DADOS DA NF-e";
            if (flag == 3) return "NÚMERO DE REGISTRO DPEC";
            // Flags 0 and 2 share the authorization label; any value other than 0 to 3 gets no
            // label.
            return (flag == decimal.Zero || flag == 2) ? "NÚMERO DO PROTOCOLO DE AUTORIZAÇÃO DA NF-e" : string.Empty;
        }

        private static string MontarCampoProtocolo(Dictionary<string, object> nota, decimal flag, string dadoFsda)
        {
            string numero;
            // Flags 0 and 2 print the authorization protocol, flag 1 the masked FSDA code, flag 3
            // the DPEC receipt, and others nothing.
            if (flag == decimal.Zero || flag == 2)
                numero = FormatadoresDanfe.FormatarProtocoloDeAutorizacao(nota["NumeroProtocolo"]);
            else if (flag == 1)
                numero = FormatadoresDanfe.AplicarMascara(dadoFsda, "9999.9999.9999.9999.9999.9999.9999.9999.9999");
            else if (flag == 3)
                numero = FormatadoresDanfe.Aparar(nota["ReciboDpec"]);
            else
                numero = string.Empty;

            string data;
            // The protocol date wins over the DPEC receipt date; without either, only the number
            // is returned, with no " - " suffix.
            if (nota["DhProtocolo"] is DateTime dataDoProtocolo)
                data = dataDoProtocolo.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            else if (nota["DhReciboDpec"] is DateTime dataDoRecibo)
                data = dataDoRecibo.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            else
                data = string.Empty;

            return data.Length > 0 ? numero + " - " + data : numero;
        }

        /// <summary>
        /// Concatenates, in this order, two municipality digits, TpEmis, the recipient CNPJ, the
        /// note value in cents padded to 14, a "1"/"2" for ICMS base and for ST base, and the issue
        /// day, then appends a verifier digit. Example with `corrigir`: cMun starting 35, TpEmis 5,
        /// a 14-digit CNPJ, vNF 1234.50 as 00000000123450, vBC positive gives 1, vBCST 0 gives 2,
        /// and day 7 gives 07, for 35 digits plus the verifier, which is 36.
        /// </summary>
        public static string MontarCodigoFsda(Dictionary<string, object> nota, bool corrigir = true)
        {
            string codigoDoMunicipio = FormatadoresDanfe.FormatarInteiroSimples(nota["cMun"]);
            // Only the first two digits of the municipality code are used; a shorter value is kept
            // whole.
            codigoDoMunicipio = codigoDoMunicipio.Length >= 2 ? codigoDoMunicipio.Substring(0, 2) : codigoDoMunicipio;

            string tpEmis = FormatadoresDanfe.FormatarInteiroSimples(nota["TpEmis"]);

            string cnpjDest = FormatadoresDanfe.Aparar(nota["CnpjD"]);

            // The value is rendered with invariant culture and the dot removed, so 1234.50 becomes
            // "123450" before padding.
            string valorNotaFormatada = (FormatadoresDanfe.DecimalOuNulo(nota["vNF"]) ?? decimal.Zero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Replace(".", string.Empty).PadLeft(14, '0');
            string bcIcmsOuStDigit = (FormatadoresDanfe.DecimalOuNulo(nota["vBC"]) ?? decimal.Zero) > decimal.Zero ? "1" : "2";
            string bcStDigit = (FormatadoresDanfe.DecimalOuNulo(nota["vBCST"]) ?? decimal.Zero) > decimal.Zero ? "1" : "2";

            // A missing issue date gives day 0, which becomes "00" with `corrigir` and "0" without
            // it.
            int diaEmiNf = nota["dEmi"] is DateTime dEmi ? dEmi.Day : 0;
            // Without `corrigir` the day is not zero-padded and the CNPJ is not padded, so the
            // code can be shorter.
            string diaEmiNfOrigem = corrigir ? diaEmiNf.ToString("00") : diaEmiNf.ToString(System.Globalization.CultureInfo.InvariantCulture);

            if (corrigir)
                cnpjDest = cnpjDest.PadLeft(14, '0');

            string finalMontado = codigoDoMunicipio + tpEmis + cnpjDest + valorNotaFormatada + bcIcmsOuStDigit + bcStDigit + diaEmiNfOrigem;
            // Any non-digit, such as punctuation left in the CNPJ, makes the whole code empty
            // instead of producing a bad barcode.
            if (!finalMontado.All(char.IsDigit))
                return string.Empty;

            int verificador = FormatadoresDanfe.CalcularDigitoVerificadorFsda(finalMontado, corrigir);
            return finalMontado + verificador.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string MontarEnderecoDoEmitente(Dictionary<string, object> nota)
        {
            string telefoneLimpo = FormatadoresDanfe.FormatarTelefoneDoEmitente(nota["Fone"]);
            // Local helper that adds a prefix and a trimmed field only when the field is
            // non-blank.
            string Trecho(string chave, string prefixo = " - ") => FormatadoresDanfe.Aparar(nota[chave]).Length > 0 ? prefixo + FormatadoresDanfe.Aparar(nota[chave]) : string.Empty;
            // The phone is added only when it is non-blank and does not read as zero; the CEP
            // follows after " / Cep ".
            return FormatadoresDanfe.Aparar(nota["xLgr"]) + Trecho("Nro") + Trecho("xCpl") + Trecho("xBairro") + Trecho("xMun") + Trecho("UF")
                + (FormatadoresDanfe.Aparar(nota["Fone"]).Length > 0 && FormatadoresDanfe.DecimalOuNulo(nota["Fone"]).GetValueOrDefault() != decimal.Zero ? " - Tel " + telefoneLimpo : string.Empty)
                + (FormatadoresDanfe.Aparar(nota["Cep"]).Length > 0 ? " / Cep " + FormatadoresDanfe.FormatarCepDanfe(FormatadoresDanfe.Aparar(nota["Cep"])) : string.Empty);
        }

        private static string DescricaoDoFrete(object modFrete)
        {
            string frete = FormatadoresDanfe.FormatarInteiroSimples(modFrete);
            // Codes outside the listed set, including blank, give an empty text.
            return frete switch
            {
                "0" => "0-REMETENTE",
                "1" => "1-DESTINATARIO",
                "2" => "2-TERCEIROS",
                "3" => "3-PROPRIO/REMETENTE",
                "4" => "4-PROPRIO/DESTINATARIO",
                "9" => "9-SEM FRETE",
                _ => string.Empty
            };
        }

        private string MontarInformacoesComplementares(Dictionary<string, object> nota, out string semTotalizadores)
        {
            // Complementary and fiscal information are joined with a newline; non-string values
            // such as DBNull count as empty.
            string fld = (nota["InfCpl"] as string ?? string.Empty).TrimEnd() + "\n" + (nota["InfAdFisco"] as string ?? string.Empty).TrimEnd();
            // "#-#" works as an in-text line break, and carriage returns are dropped so only "\n"
            // remains.
            fld = fld.Replace("#-#", "\n").Replace("\r", string.Empty);

            // Without multiline mode this removes only blank or whitespace lines at the very start
            // of the text.
            fld = Regex.Replace(fld, @"^(?:[ \t]*\n)+", string.Empty);
            // Text made only of newlines becomes empty; otherwise inner and trailing newlines are
            // kept, so "A#-#B" with no fiscal text gives "A\nB\n".
            semTotalizadores = fld.Trim('\n').Length == 0 ? string.Empty : fld;
            return semTotalizadores;
        }

        private string AcrescentarTotalizadoresDeIcms(string infcpl)
        {
            // The first slot is aliased to Alq1, Base1 and Val1 while slots 2 to 5 keep their
            // column names, which is why the loop builds names differently for i equal to 1.
            string sql = $"SELECT AlqIcm AS Alq1, BaseIcm AS Base1, ValIcm AS Val1, AlqIcm2, BaseIcm2, ValIcm2, AlqIcm3, BaseIcm3, ValIcm3, AlqIcm4, BaseIcm4, ValIcm4, AlqIcm5, BaseIcm5, ValIcm5 FROM {ConsultasDanfe.TabelaDaNota(NotaDeSaida)} WHERE NumOrd = @numOrd";
            var linha = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));
            if (linha.Count == 0) return infcpl;
            var l = linha[0];
            var acrescimo = new StringBuilder();
            for (int i = 1; i <= 5; i++)
            {
                string alq = i == 1 ? "Alq1" : "AlqIcm" + i;
                string bc = i == 1 ? "Base1" : "BaseIcm" + i;
                string val = i == 1 ? "Val1" : "ValIcm" + i;
                // Only slots with a positive rate are printed, three lines each; for example rates
                // in slots 1 and 3 give ALQICM1, BASEICM1, VALICM1, ALQICM3, BASEICM3 and VALICM3.
                if ((FormatadoresDanfe.DecimalOuNulo(l[alq]) ?? decimal.Zero) > decimal.Zero)
                {
                    acrescimo.Append("ALQICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[alq], 2) + "\n");
                    acrescimo.Append("BASEICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[bc], 2) + "\n");
                    acrescimo.Append("VALICM" + i + ": " + FormatadoresDanfe.FormatarNumero(l[val], 2) + "\n");
                }
            }
            if (acrescimo.Length == 0) return infcpl;
            // A newline goes before the totals only when there is existing non-blank text, so
            // totals alone do not start with a blank line.
            return (infcpl.Trim('\n').Length > 0 ? infcpl + "\n" : string.Empty) + acrescimo;
        }

        private string MontarDuplicatas()
        {
            // Duplicates are ordered by due date; none yields an empty string.
            string sql = $"SELECT TOP {LimiteDeDuplicatas} NDupDanfe FROM DadosCobrancaNFE WHERE NumOrd = @numOrd ORDER BY DVenc";
            var linhas = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));

            var strings = linhas
                .Select(l => FormatadoresDanfe.Aparar(l["NDupDanfe"]))
                .ToList();

            return string.Join(" | ", strings);
        }

        private string MontarQuadroPagamento()
        {
            // Payment type '90' is excluded, and the amounts are summed by type name, so two card
            // payments show as one line.
            string sql = @"SELECT t.TipoPagamento, SUM(d.vPag) AS vPag FROM DadosPagamentoNFe d
               INNER JOIN TipoPagamento t ON t.tPag = d.tPag
               WHERE d.NumOrd = @numOrd AND d.tPag <> '90' GROUP BY t.TipoPagamento";
            var linhas = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));
            // Each line reads as the type, " - R$ " and the amount with two decimals, joined by "
            // | ".
            return string.Join(" | ", linhas.Select(l => FormatadoresDanfe.Aparar(l["TipoPagamento"]) + " - R$ " + FormatadoresDanfe.FormatarNumero(l["vPag"], 2)));
        }

        private string ObterFormaDePagamento(int empresaOid)
        {
            List<Dictionary<string, object>> linhas;
            if (NotaDeSaida)
            {
                // Only the outgoing note's CondPag above 7 is looked up; lower values give no
                // payment form.
                string sql = "SELECT i.Nome FROM NFSaidaCad nf INNER JOIN Item i ON nf.CondPag = i.Oid WHERE nf.NumOrd = @numOrd AND nf.CondPag > 7";
                linhas = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));
            }
            else
            {
                string tpoRevenda = ObterParametroTexto(Enterprise.Utils.Parametros.SistemaVendas.Empresa.TPO_COMISSAO_REVENDA, empresaOid).Trim();
                var parametros = ConsultasDanfe.ParametrosDaNota(numeroOrdem);
                string filtroDoTpo = string.Empty;
                // The revenda TPO filter and its parameter are added together, and only when the
                // company parameter is non-blank.
                if (tpoRevenda.Length > 0) { filtroDoTpo = " AND c.RTpo <> @tpoRevenda"; parametros.Add(ParametroSQL.Criar("@tpoRevenda", tpoRevenda)); }
                string sql = "SELECT i.Nome FROM NFEntraCad nf" +
                   "\r\n                   INNER JOIN ContaaPagar_r c ON nf.OidDocDeOrigem = c.rDocDeOrigem" +
                   "\r\n                   INNER JOIN Item i ON c.rFormaDePagar = i.Oid" +
                   "\r\n                   WHERE nf.NumOrd = @numOrd" + filtroDoTpo;
                linhas = ExecutarSQL.DictAsObject(sql, dbContext, parametros);
            }
            // When several rows match, only the first name is used.
            if (linhas.Count <= 0)
                return string.Empty;
            return FormatadoresDanfe.Aparar(linhas[0]["Nome"]);
        }
            // A marca do volume (quadro VOLUMES) usa a mesma marca gravada em CarVoluFat do primeiro volume.

        private string ObterMarcaDoVolume()
        {
            string sql = $"SELECT TOP 1 Marca FROM CarVoluFat WHERE NumOrd = @numOrd ORDER BY Item";
            var linhas = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));
            // With no CarVoluFat row the mark is empty.
            if (linhas.Count <= 0) return string.Empty;
            return FormatadoresDanfe.Aparar(linhas[0]["Marca"]);
        }

        /// <summary>
        /// Logotipo gravado na nota prevalece sobre o enviado nas opções.
        /// </summary>
        private byte[] ObterLogotipo(string caminhoNaNota)
        {
            try
            {
                // Any read error falls through to the options logo, which may be null; callers
                // check for null or empty.
                if (caminhoNaNota.Length > 0 && System.IO.File.Exists(caminhoNaNota))
                    return System.IO.File.ReadAllBytes(caminhoNaNota);
            }
            catch (Exception)
            {
            }
            return opcoes.Logotipo;
        }

        internal static string ImagemEmbarcadaEmBase64(string nomeDoRecurso)
        {
            // Returns empty when the resource is missing from the assembly.
            using (var fluxo = typeof(DanfeDataSetBase).Assembly.GetManifestResourceStream(nomeDoRecurso))
            {
                if (fluxo == null) return string.Empty;
                using (var memoria = new System.IO.MemoryStream())
                {
                    fluxo.CopyTo(memoria);
                    return Convert.ToBase64String(memoria.ToArray());
                }
            }
        }

        private static string LerArquivoEmBase64(string caminho)
        {
            try
            {
                // Blank paths, missing files and read errors all give an empty string.
                return (!string.IsNullOrWhiteSpace(caminho) && System.IO.File.Exists(caminho))
                    ? Convert.ToBase64String(System.IO.File.ReadAllBytes(caminho))
                    : string.Empty;
            }
            catch (Exception) { return string.Empty; }
        }

        protected static string CstDanfeDoItem(Dictionary<string, object> linhaSql)
        {
            string csosn = FormatadoresDanfe.Aparar(linhaSql["CSOSN"]);
            // A non-blank CSOSN is returned as it is; otherwise Orig plus the CST padded to two
            // digits, for example Orig 1 and CST 0 give "100".
            return csosn.Length > 0
                ? csosn
                : FormatadoresDanfe.FormatarInteiroSimples(linhaSql["Orig"]) + FormatadoresDanfe.FormatarInteiroSimples(linhaSql["CST"]).PadLeft(2, '0');
        }

        /// <summary>
        /// Same cleanup as the note text: "#-#" becomes a newline, carriage returns are removed and
        /// the ends are trimmed.
        /// </summary>
        protected static string InformacaoAdicionalDoItem(Dictionary<string, object> linhaSql)
            => (linhaSql["infadprod"] as string ?? string.Empty).Replace("#-#", "\n").Replace("\r", string.Empty).Trim();

        private Dictionary<string, object> MontarItem(Dictionary<string, object> l)
        {
            string codigoDoProduto = FormatadoresDanfe.Aparar(l["CProd"]);
            string descricaoDoProduto = FormatadoresDanfe.Aparar(l["xProd"]);
            string informacaoAdicionalDoItem = InformacaoAdicionalDoItem(l);

            // A unidade tributavel so acompanha a comercial quando forem diferentes e sem desconto por item.
            string unidadeComercial = FormatadoresDanfe.Aparar(l["uCom"]);
            string unidadeTributavel = FormatadoresDanfe.Aparar(l["uTrib"]);
            // Units are compared with an exact case-sensitive match, so "un" and "UN" count as
            // different.
            bool unidadesNaoBatem = !string.Equals(unidadeTributavel, unidadeComercial, StringComparison.Ordinal);
            bool exibeQuantidadeTributavel = unidadeTributavel.Length > 0 && (unidadesNaoBatem) && !DescontoPorItemAtivo;

            string csosn = FormatadoresDanfe.Aparar(l["CSOSN"]);
            string cstDaLinha = CstDanfeDoItem(l);
            // Without per-item discount a CSOSN gets the origin digit in front, for example Orig 0
            // and CSOSN 102 give "0102"; with it, the bare "102" from `CstDanfeDoItem` is used.
            string cstCsosn = DescontoPorItemAtivo ? cstDaLinha : (csosn.Length > 0
                ? FormatadoresDanfe.FormatarInteiroSimples(l["Orig"]) + csosn
                : cstDaLinha);

            decimal valorBrutoDoItem = FormatadoresDanfe.DecimalOuNulo(l["VProd"]) ?? decimal.Zero;
            decimal valorDoDescontoNoItem = FormatadoresDanfe.DecimalOuNulo(l["VDesc"]) ?? decimal.Zero;

            // Keys here are what the report reads per item; `CompletarItem` may add more.
            var item = new Dictionary<string, object>
            {
                ["CodigoProduto"] = FormatadoresDanfe.SanitizarParaCp1252(codigoDoProduto),
                ["Descricao"] = FormatadoresDanfe.SanitizarParaCp1252(descricaoDoProduto + (informacaoAdicionalDoItem.Length > 0 ? " " : string.Empty) + informacaoAdicionalDoItem),
                ["Ncm"] = FormatadoresDanfe.Aparar(l["NCM"]),
                ["Cfop"] = FormatadoresDanfe.FormatarInteiroSimples(l["Cfop"]),
                ["CstCsosn"] = cstCsosn,
                ["Unidade"] = FormatadoresDanfe.SanitizarParaCp1252((unidadesNaoBatem) && !DescontoPorItemAtivo ? (unidadeComercial + " " + unidadeTributavel).Trim() : unidadeComercial),
                ["Quantidade"] = FormatadoresDanfe.FormatarNumero(l["qCom"], CasasQuantidade),
                ["QuantidadeTributavel"] = exibeQuantidadeTributavel ? FormatadoresDanfe.FormatarNumero(l["qTrib"], CasasQuantidade) : string.Empty,
                ["ValorUnitario"] = FormatadoresDanfe.FormatarNumero(l["vUnCom"], CasasValorUnitario),
                ["ValorUnitarioTributavel"] = exibeQuantidadeTributavel ? FormatadoresDanfe.FormatarNumero(l["vUnTrib"], CasasValorUnitario) : string.Empty,
                ["ValorDesconto"] = DescontoPorItemAtivo ? FormatadoresDanfe.FormatarNumero(valorDoDescontoNoItem, CasasValorUnitario) : string.Empty,
                ["ValorTotal"] = FormatadoresDanfe.FormatarNumero(DescontoPorItemAtivo ? (valorBrutoDoItem - valorDoDescontoNoItem) : valorBrutoDoItem, 2),
                ["BaseIcms"] = FormatadoresDanfe.FormatarNumero(l["Vbc"], 2),
                ["ValorIcms"] = FormatadoresDanfe.FormatarNumero(l["VICMS"], 2),
                ["ValorIpi"] = FormatadoresDanfe.FormatarNumero(l["Vipi"], 2),
                ["AliquotaIcms"] = FormatadoresDanfe.FormatarNumero(l["Picms"], 2),
                ["AliquotaIpi"] = FormatadoresDanfe.FormatarNumero(l["Pipi"], 2),
                ["BaseIcmsSt"] = FormatadoresDanfe.FormatarNumero(l["Vbcst"], 2),
                ["ValorIcmsSt"] = FormatadoresDanfe.FormatarNumero(l["VICMSST"], 2)
            };
            CompletarItem(item, l);
            return item;
        }

        /// <summary>
        /// Trims and compares without case, so " s " counts as yes and null counts as no.
        /// </summary>
        private static bool EhSim(string valor) => string.Equals((valor ?? string.Empty).Trim(), "S", StringComparison.OrdinalIgnoreCase);

        /// <summary>Le um parametro pelo nome interno.</summary>
        private string ObterParametroTexto(string nomeInterno, int oidItem)
            => LeitorDeParametrosDanfe.LerTexto(nomeInterno, oidItem, dbContext);

        /// <summary>
        /// Checks for an Aditivo row with this definition and this exact numeric value.
        /// </summary>
        private bool AditivoExiste(int oidItem, int definicao, int valor)
        {
            // A non-positive id returns false without querying, which covers an unknown company.
            if (oidItem <= 0) return false;
            const string legado = "SELECT 1 FROM Aditivo WHERE RItem = @i AND RDefinicao = @d AND NValor = @v";
            return ExecutarSQL.VerificarExisteRegistro(legado, dbContext,
                new List<ParametroSQL> { ParametroSQL.Criar("@i", oidItem), ParametroSQL.Criar("@d", definicao), ParametroSQL.Criar("@v", valor) });
        }

        private string ObterTextoDoAditivo(int oidItem, int definicao)
        {
            // When several rows exist, the one with the highest Oid is read; none gives empty
            // text.
            var linhas = ExecutarSQL.DictAsObject("SELECT TOP 1 SValor FROM Aditivo WHERE RItem = @i AND RDefinicao = @d ORDER BY Oid DESC",
                dbContext, new List<ParametroSQL> { ParametroSQL.Criar("@i", oidItem), ParametroSQL.Criar("@d", definicao) });
            return linhas.Count > 0 ? FormatadoresDanfe.Aparar(linhas[0]["SValor"]) : string.Empty;
        }

        /// <summary>Verifica se o TPO da nota tem a definição ligada.</summary>
        private bool TpoLigado(string tpo, int definicao)
        {
            // A blank TPO code is never on; the code is matched against the trimmed TPO_V code.
            if (tpo.Length == 0) return false;
            var tpos = ExecutarSQL.DictAsObject("SELECT TOP 1 Oid FROM TPO_V WHERE RTRIM(Codigo) = @t", dbContext, new List<ParametroSQL> { ParametroSQL.Criar("@t", tpo) });
            if (tpos.Count == 0) return false;
            // The TPO is on only if its latest Aditivo text for the definition is "S".
            return EhSim(ObterTextoDoAditivo(Convert.ToInt32(tpos[0]["Oid"]), definicao));
        }

        /// <summary>
        /// Output shape is parametros as a string map, dados as the item array and an empty
        /// subdatasets object, without indentation.
        /// </summary>
        public override string ToJson()
        {
            var parametrosJson = new JObject();
            foreach (var item in _parametros) parametrosJson[item.Key] = item.Value;

            return new JObject
            {
                ["parametros"] = parametrosJson,
                ["dados"] = JArray.FromObject(_itens),
                ["subdatasets"] = new JObject()
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Only JSON output is available; asking for XML throws.
        /// </summary>
        public override string ToXml() => throw new NotSupportedException("O DANFE completo usa entrada JSON (queryString language=json).");

        /// <summary>
        /// Returns a copy, so callers can change it without touching the loaded parameters.
        /// </summary>
        public override Dictionary<string, string> ObterParametros() => new Dictionary<string, string>(_parametros);
    }
}
