/*
 * Produces the entry register book in stages. _ExecutarValidacoes rejects missing or inverted
 * filters, and _InicializaFiltros wraps the raw FiltrosRegistroDeEntrada values in typed filter
 * objects. _InicializaParametros turns those same objects into display text, so it only works
 * after them. _Carregar runs the single T-SQL statement from MontarConsulta and hands the rows to
 * MontarLinhas, which emits one series row per CFOP line and, when asked, adds ICMS totals by CFOP
 * and by state through Acumular. Flag filters are plain strings, and only the exact value "S"
 * switches a feature on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.Parametro;
using RegistroBaseResumo = Enterprise.Datasets.LivroFiscal.RegistroDeSaida.RegistroDeSaidaDataSet.RegistroBaseResumo;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeEntrada
{
    /// <summary>
    /// Livro de Registro de Entradas (modelos 1, 2 e 5): notas fiscais de entrada escrituradas da filial no período
    /// (data de chegada), uma linha por CFOP/alíquota da nota, com os resumos de ICMS por CFOP e por estado.
    /// Espelha o Registro de Saída (RegistroDeSaidaDataSet) sobre as tabelas de entrada (NFENTRACAD/CFOENTRCAD).
    /// </summary>
    public class RegistroDeEntradaDataSet : Dataset<RegistroDeEntradaDataSet>
    {
        /// <summary>
        /// Typed filters rebuilt from the input in _InicializaFiltros. Every string flag among them
        /// is compared with "S" only, so "s", "Sim", blank or null all count as off.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataEmissaoInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataEmissaoFinal { get; set; }
        public FiltroIgual<string> Oficial { get; set; }
        public FiltroIgual<string> ImprimirNotaFiscalDeServico { get; set; }
        public FiltroIgual<string> ImprimirUfDaNotaFiscal { get; set; }
        public FiltroIgual<int> Modelo { get; set; }
        public FiltroIgual<string> ImprimirTotais { get; set; }
        public FiltroIgual<string> ImprimirIpiEmOutrosIcms { get; set; }
        public FiltroIgual<string> ImprimirNotasFiscaisCanceladas { get; set; }
        public FiltroIgual<string> Cfop { get; set; }
        public FiltroIgual<string> EmitirNomeDaFilial { get; set; }
        public FiltroIgual<string> SerieDaNotaFiscal { get; set; }
        public FiltroIgual<string> ImprimirResumoDeIcmsPorCfop { get; set; }
        public FiltroIgual<string> ImprimirResumoPorEstado { get; set; }
        public FiltroIgual<string> ImprimirNumeroLivro { get; set; }
        public FiltroIgual<string> ImprimirNotaFiscalCanceladaComValorZerado { get; set; }
        public FiltroIgual<string> OrdenarPorNumeroDaNota { get; set; }
        public FiltroIn<int[]> ListaCodigoFornecedor { get; set; }

        /// <summary>
        /// Header texts filled by _InicializaParametros from the filter objects. They describe the
        /// selection and are not read by MontarConsulta or MontarLinhas.
        /// </summary>
        [Parametro]
        public string Sistema { get; set; }
        [Parametro]
        public string Caminho { get; set; }
        [Parametro]
        public string ParametroLivro { get; set; }
        [Parametro]
        public string ParametroFilialSelecionada { get; set; }
        [Parametro]
        public string ParametroPeriodo { get; set; }
        [Parametro]
        public string ParametroOficial { get; set; }
        [Parametro]
        public string ParametroCfop { get; set; }
        [Parametro]
        public string ParametroSerieDaNotaFiscal { get; set; }
        [Parametro]
        public string ParametroImprimirUfDaNotaFiscal { get; set; }
        [Parametro]
        public string ParametroImprimirTotais { get; set; }
        [Parametro]
        public string ParametroImprimirIpiEmOutrosIcms { get; set; }
        [Parametro]
        public string ParametroImprimirResumoDeIcmsPorCfop { get; set; }
        [Parametro]
        public string ParametroImprimirResumoPorEstado { get; set; }
        [Parametro]
        public string ParametroModelo { get; set; }

        /// <summary>
        /// One output column per property. MontarLinhas adds values keyed by nameof of these
        /// properties, passing each in its element type: a DateTime for DataDeEntrada, a decimal
        /// for ValorContabil, an int for CodigoEmitente.
        /// </summary>
        [EhSeries]
        public Series<DateTime> DataDeEntrada { get; set; } = new Series<DateTime>();
        [EhSeries]
        public Series<string> EspecieDocumento { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> SerieNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> NumeroNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<DateTime> DataDeEmissaoNfe { get; set; } = new Series<DateTime>();
        [EhSeries]
        public Series<int> CodigoEmitente { get; set; } = new Series<int>();
        [EhSeries]
        public Series<string> Emitente { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> Estado { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> ValorContabil { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> Cfo { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> TipoDeImposto { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> BaseIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> AliquotaIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> IsentoIcmsNaoTributada { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> OutroIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> SituacaoNfe { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> CNPJ { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> ModeloNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> NotaFiscalTpo { get; set; } = new Series<string>();

        /// <summary>
        /// Both summary lists are set at the end of MontarLinhas, and each stays null, not an empty
        /// list, when its print flag is not "S".
        /// </summary>
        [SubDataset(Nome = "ResumoDeIcmsPorCfop")]
        public List<RegistroBaseResumo> ResumoDeIcmsPorCfop { get; set; }

        [SubDataset(Nome = "ResumoDeIcmsPorEstado")]
        public List<RegistroBaseResumo> ResumoDeIcmsPorEstado { get; set; }

        public RegistroDeEntradaDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            this.CodigoMenuAcesso = "2";
        }

        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            var f = this.Filtros as FiltrosRegistroDeEntrada;

            // The checks run in order and the first one that fails supplies the message: a Filtros
            // of another type, then a blank branch code, then a missing start or end date, then a
            // start after the end. Equal dates pass, so a one-day period is valid.
            string mensagem = f == null ? "Filtros de entrada inválidos."
                : string.IsNullOrWhiteSpace(f.CodigoFilial) ? "Filial deve ser informada."
                : !f.DataInicial.HasValue || !f.DataFinal.HasValue ? "Período deve ser informado."
                : f.DataInicial > f.DataFinal ? "Data inicial maior que a data final."
                : null;

            if (mensagem == null)
                return true;

            // Every failure shares the code E000A; only the message tells the cases apart.
            erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = mensagem };
            return false;
        }

        protected override void _InicializaFiltros()
        {
            // This is a direct cast, unlike the as in _ExecutarValidacoes, so a Filtros of another
            // type throws InvalidCastException here instead of producing a message.
            var f = (FiltrosRegistroDeEntrada)this.Filtros;

            this.CodigoFilial = new FiltroIgual<string>(f.CodigoFilial);
            this.DataInicial = new FiltroMaiorOuIgual<DateTime?>(f.DataInicial);
            this.DataFinal = new FiltroMenorOuIgual<DateTime?>(f.DataFinal);
            this.DataEmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(f.DataEmissaoInicial);
            this.DataEmissaoFinal = new FiltroMenorOuIgual<DateTime?>(f.DataEmissaoFinal);
            this.Oficial = new FiltroIgual<string>(f.Oficial);
            this.ImprimirNotaFiscalDeServico = new FiltroIgual<string>(f.ImprimirNotaFiscalDeServico);
            this.ImprimirUfDaNotaFiscal = new FiltroIgual<string>(f.ImprimirUfDaNotaFiscal);
            this.Modelo = new FiltroIgual<int>(f.Modelo);
            this.ImprimirTotais = new FiltroIgual<string>(f.ImprimirTotais);
            this.ImprimirIpiEmOutrosIcms = new FiltroIgual<string>(f.ImprimirIpiEmOutrosIcms);
            this.ImprimirNotasFiscaisCanceladas = new FiltroIgual<string>(f.ImprimirNotasFiscaisCanceladas);
            this.Cfop = new FiltroIgual<string>(f.Cfop);
            this.EmitirNomeDaFilial = new FiltroIgual<string>(f.EmitirNomeDaFilial);
            this.SerieDaNotaFiscal = new FiltroIgual<string>(f.SerieDaNotaFiscal);
            this.ImprimirResumoDeIcmsPorCfop = new FiltroIgual<string>(f.ImprimirResumoDeIcmsPorCfop);
            this.ImprimirResumoPorEstado = new FiltroIgual<string>(f.ImprimirResumoPorEstado);
            this.ImprimirNumeroLivro = new FiltroIgual<string>(f.ImprimirNumeroLivro);
            this.ImprimirNotaFiscalCanceladaComValorZerado = new FiltroIgual<string>(f.ImprimirNotaFiscalCanceladaComValorZerado);
            this.OrdenarPorNumeroDaNota = new FiltroIgual<string>(f.OrdenarPorNumeroDaNota);
            this.ListaCodigoFornecedor = new FiltroIn<int[]>(f.ListaCodigoFornecedor, this.dbContext);
        }

        protected override void _InicializaParametros()
        {
            this.Sistema = "TradeWin Padrão";
            this.Caminho = "Livros Fiscais / Relatórios / Registro de Entrada";
            // Reads Modelo.Valor, so _InicializaFiltros must already have run or this throws
            // NullReferenceException on the unset property.
            this.ParametroModelo = this.Modelo.Valor.ToString();
            this.ParametroFilialSelecionada = _MontarParametroString(this.CodigoFilial);
            this.ParametroPeriodo = _MontarParametroPeriodo(this.DataInicial, this.DataFinal);
            this.ParametroCfop = _MontarParametroString(this.Cfop);
            this.ParametroSerieDaNotaFiscal = _MontarParametroString(this.SerieDaNotaFiscal);
            this.ParametroOficial = _MontarParametroSimNao(this.Oficial);
            this.ParametroImprimirUfDaNotaFiscal = _MontarParametroSimNao(this.ImprimirUfDaNotaFiscal);
            this.ParametroImprimirTotais = _MontarParametroSimNao(this.ImprimirTotais);
            this.ParametroImprimirIpiEmOutrosIcms = _MontarParametroSimNao(this.ImprimirIpiEmOutrosIcms);
            this.ParametroImprimirResumoDeIcmsPorCfop = _MontarParametroSimNao(this.ImprimirResumoDeIcmsPorCfop);
            this.ParametroImprimirResumoPorEstado = _MontarParametroSimNao(this.ImprimirResumoPorEstado);

            // A single space is the placeholder when the book number is not printed or no
            // parameter value is found.
            this.ParametroLivro = " ";
            if (this.ImprimirNumeroLivro.Valor == "S")
            {
                // Resolves the branch Oid from CodigoFilial. With no matching branch,
                // FirstOrDefault yields the type's default and the parameter lookup still runs
                // with that value.
                var oidFilial = this.dbContext.Filiais.Where(x => x.CodigoFilial == this.CodigoFilial.Valor).Select(x => x.Oid).FirstOrDefault();
                var livro = new ObterParametros().Executar(new ObterParametroInput
                {
                    NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.LIVRO_ATUAL_REGISTRO_INVENTARIO,
                    OidItem = oidFilial
                }, this.dbContext, true).Resultado;
                // A null Resultado and a null Valor both fall back to the single space.
                this.ParametroLivro = livro?.Valor ?? " ";
            }
        }

        public override ResultadoOperacao<RegistroDeEntradaDataSet> _Carregar()
        {
            // The whole result set arrives as a list with one string dictionary per row before any
            // row is built. Exceptions from the query or from the conversions in MontarLinhas are
            // not caught here.
            var linhas = ExecutarSQL.Dict(this.MontarConsulta(), this.dbContext);
            this.MontarLinhas(linhas);
            return ResultadoOperacao<RegistroDeEntradaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// A missing column, or null, empty or whitespace text, reads as 0. Any other text goes
        /// through Convert.ToDecimal, which uses the current culture and throws FormatException for
        /// text that is not a number.
        /// </summary>
        private static decimal Decimal(Dictionary<string, string> linha, string campo) =>
            linha.TryGetValue(campo, out var valor) && !string.IsNullOrWhiteSpace(valor) ? Convert.ToDecimal(valor) : 0m;

        /// <summary>
        /// Consulta (T-SQL) das notas de entrada escrituradas no livro fiscal (LIF = 1) da filial, com os valores por CFOP.
        /// </summary>
        protected string MontarConsulta()
        {
            // The branch and N.LIF = 1 conditions are always added, unlike the optional filters
            // below.
            var condicoes = new List<string>
            {
                this.CodigoFilial.ToSqlWhere("N.FILIAL"),
                "N.LIF = 1"
            };

            // Either cancelled-note flag widens the set to rows with DTCANCEL set, even when
            // ATUALIZ is not 1. Otherwise only ATUALIZ = 1 rows without a cancel date qualify. The
            // else text needs no parentheses because every condition is joined with AND.
            if (this.ImprimirNotasFiscaisCanceladas.Valor == "S" || this.ImprimirNotaFiscalCanceladaComValorZerado.Valor == "S")
                condicoes.Add("(N.ATUALIZ = 1 OR N.DTCANCEL IS NOT NULL)");
            else
                condicoes.Add("N.ATUALIZ = 1 AND N.DTCANCEL IS NULL");

            // The two date ranges hit different columns: DataInicial/DataFinal use DTCHEG, the
            // emission pair uses DTEMIS. Each bound is added only when set, so a missing bound
            // leaves that side unlimited.
            if (this.FiltroDefinido(this.DataInicial)) condicoes.Add(this.DataInicial.ToSqlWhere("N.DTCHEG"));
            if (this.FiltroDefinido(this.DataFinal)) condicoes.Add(this.DataFinal.ToSqlWhere("N.DTCHEG"));
            if (this.FiltroDefinido(this.DataEmissaoInicial)) condicoes.Add(this.DataEmissaoInicial.ToSqlWhere("N.DTEMIS"));
            if (this.FiltroDefinido(this.DataEmissaoFinal)) condicoes.Add(this.DataEmissaoFinal.ToSqlWhere("N.DTEMIS"));
            if (this.SerieDaNotaFiscal.FiltroPreenchido()) condicoes.Add(this.SerieDaNotaFiscal.ToSqlWhere("N.SERIE"));
            // Filtering on C.CFO drops the note's other CFOP lines, so its VALCONTAB lands on
            // whichever remaining line MontarLinhas meets first.
            if (this.Cfop.FiltroPreenchido()) condicoes.Add(this.Cfop.ToSqlWhere("C.CFO"));
            if (this.FiltroDefinido(this.ListaCodigoFornecedor)) condicoes.Add(this.ListaCodigoFornecedor.ToSqlWhere("N.CODFOR"));
            // ISNULL keeps notes whose MODELONF is null; only rows with MODELONF 'SE' are removed
            // when service notes are not requested.
            if (this.ImprimirNotaFiscalDeServico.Valor != "S") condicoes.Add("ISNULL(N.MODELONF,'') <> 'SE'");

            // C.CFO is always the last sort key, so rows sharing DTCHEG and NUMNOTA come in CFO
            // order.
            string ordem = this.OrdenarPorNumeroDaNota.Valor == "S" ? "N.NUMNOTA, N.DTCHEG" : "N.DTCHEG, N.NUMNOTA";

            return $@"SELECT N.NUMORD NF_NUMORD, N.VALCONTAB NF_VALCONTAB, N.NUMNOTA NF_NUMNOTA, N.ESPDOC NF_ESPDOC, N.SERIE NF_SERIE,
                             N.DTEMIS NF_DTEMIS, N.DTCHEG NF_DTCHEG, N.CODFOR NF_CODFOR, N.ESTADO NF_ESTADO, N.MODELONF, N.TPO NF_TPO,
                             N.DTCANCEL NF_DTCANCEL, ISNULL(CP.SITUACAONFE,'') NF_SITUACAONFE,
                             C.CFO, C.BASEICM, C.ALQICM, C.VALICM, C.OUTRICM, C.VALSEMICM, C.BASEIPI, C.VALIPI, C.OUTRIPI, C.VALSEMIPI,
                             ISNULL(P.RAZAOSOCIAL,'') RAZAOSOCIAL, ISNULL(P.IDENTIFICADOR,'') CNPJ
                      FROM NFENTRACAD N
                      JOIN CFOENTRCAD C ON (N.NUMORD = C.NUMORD)
                      LEFT JOIN COMPLEMENTONFENTRA CP ON (CP.NUMORD = N.NUMORD)
                      LEFT JOIN PESSOA_R P ON (P.OID = N.CODFOR)
                      WHERE {string.Join(" AND ", condicoes)}
                      ORDER BY {ordem}, C.CFO";
        }

        /// <summary>
        /// Monta as linhas do livro a partir das linhas da consulta: o valor contábil da nota entra só na primeira linha
        /// da nota; canceladas com valor zerado (quando pedido) saem com valores zerados; IPI vai para "outras" de ICMS
        /// quando pedido; resumos por CFOP e por estado quando pedidos.
        /// </summary>
        protected void MontarLinhas(List<Dictionary<string, string>> linhas)
        {
            // Holds the key of each note already emitted for the whole loop, so VALCONTAB is
            // counted once per note rather than once per CFOP line.
            var notasJaLancadas = new HashSet<string>();
            var resumoCfop = new Dictionary<string, RegistroBaseResumo>();
            var resumoEstado = new Dictionary<string, RegistroBaseResumo>();

            foreach (var linha in linhas)
            {
                // Any non-blank DTCANCEL marks the row cancelled, whatever NF_SITUACAONFE says.
                bool cancelada = !string.IsNullOrWhiteSpace(linha.GetValueOrDefault("NF_DTCANCEL"));
                // Zeroing needs both a cancelled row and the zeroed-value flag. With only
                // ImprimirNotasFiscaisCanceladas on, cancelled rows keep their amounts and are
                // just labelled CANCELADA.
                bool zerar = cancelada && this.ImprimirNotaFiscalCanceladaComValorZerado.Valor == "S";
                // Falls back to NF_NUMNOTA when NF_NUMORD is missing or null; this key decides the
                // once-per-note rule.
                string numOrd = linha.GetValueOrDefault("NF_NUMORD") ?? linha.GetValueOrDefault("NF_NUMNOTA");

                // The short-circuit order matters: for a zeroed row, Add is never called. Example:
                // a note with VALCONTAB 1000 and two CFOP lines shows 1000 on the first line and 0
                // on the second, so the column and the CFOP summary total 1000, not 2000.
                decimal valorContabil = zerar || !notasJaLancadas.Add(numOrd) ? 0m : Decimal(linha, "NF_VALCONTAB");
                decimal baseIcms = zerar ? 0m : Decimal(linha, "BASEICM");
                decimal valorIcms = zerar ? 0m : Decimal(linha, "VALICM");
                decimal isentas = zerar ? 0m : Decimal(linha, "VALSEMICM");
                // OUTRICM plus VALIPI when ImprimirIpiEmOutrosIcms is "S". With OUTRICM 50 and
                // VALIPI 20, the row shows 70 with the flag on and 50 with it off.
                decimal outras = zerar ? 0m : Decimal(linha, "OUTRICM") + (this.ImprimirIpiEmOutrosIcms.Valor == "S" ? Decimal(linha, "VALIPI") : 0m);
                string cfop = linha.GetValueOrDefault("CFO")?.Trim();
                // The trimmed state feeds the state summary even when the row's Estado column is
                // blanked because ImprimirUfDaNotaFiscal is off.
                string estado = linha.GetValueOrDefault("NF_ESTADO")?.Trim();

                // DTCHEG and DTEMIS are read with the indexer, so a missing column throws
                // KeyNotFoundException. CodigoEmitente becomes 0 when NF_CODFOR is null.
                // AliquotaIcms is kept even on zeroed rows, and TipoDeImposto is always ICMS.
                Adicionar(new Dictionary<string, object>
                {
                    { nameof(this.DataDeEntrada), Convert.ToDateTime(linha["NF_DTCHEG"]) },
                    { nameof(this.EspecieDocumento), linha.GetValueOrDefault("NF_ESPDOC")?.Trim() },
                    { nameof(this.SerieNotaFiscal), linha.GetValueOrDefault("NF_SERIE")?.Trim() },
                    { nameof(this.NumeroNotaFiscal), linha.GetValueOrDefault("NF_NUMNOTA")?.Trim() },
                    { nameof(this.DataDeEmissaoNfe), Convert.ToDateTime(linha["NF_DTEMIS"]) },
                    { nameof(this.CodigoEmitente), Convert.ToInt32(linha.GetValueOrDefault("NF_CODFOR") ?? "0") },
                    { nameof(this.Emitente), linha.GetValueOrDefault("RAZAOSOCIAL")?.Trim() },
                    { nameof(this.Estado), this.ImprimirUfDaNotaFiscal.Valor == "S" ? estado : "" },
                    { nameof(this.ValorContabil), valorContabil },
                    { nameof(this.Cfo), cfop },
                    { nameof(this.TipoDeImposto), "ICMS" },
                    { nameof(this.BaseIcms), baseIcms },
                    { nameof(this.AliquotaIcms), Decimal(linha, "ALQICM") },
                    { nameof(this.ValorIcms), valorIcms },
                    { nameof(this.IsentoIcmsNaoTributada), isentas },
                    { nameof(this.OutroIcms), outras },
                    { nameof(this.SituacaoNfe), cancelada ? "CANCELADA" : linha.GetValueOrDefault("NF_SITUACAONFE")?.Trim() },
                    { nameof(this.CNPJ), linha.GetValueOrDefault("CNPJ")?.Trim() },
                    { nameof(this.ModeloNotaFiscal), linha.GetValueOrDefault("MODELONF")?.Trim() },
                    { nameof(this.NotaFiscalTpo), linha.GetValueOrDefault("NF_TPO")?.Trim() }
                });

                // Each summary gets the same possibly zeroed values as the row, including the
                // once-per-note ValorContabil.
                if (this.ImprimirResumoDeIcmsPorCfop.Valor == "S")
                    Acumular(resumoCfop, cfop, valorContabil, baseIcms, valorIcms, isentas, outras);
                if (this.ImprimirResumoPorEstado.Valor == "S")
                    Acumular(resumoEstado, estado, valorContabil, baseIcms, valorIcms, isentas, outras);
            }

            // Summaries are ordered by Codigo as text.
            this.ResumoDeIcmsPorCfop = this.ImprimirResumoDeIcmsPorCfop.Valor == "S" ? resumoCfop.Values.OrderBy(r => r.Codigo).ToList() : null;
            this.ResumoDeIcmsPorEstado = this.ImprimirResumoPorEstado.Valor == "S" ? resumoEstado.Values.OrderBy(r => r.Codigo).ToList() : null;
        }

        /// <summary>
        /// Adds one row's amounts into the bucket for codigo, creating the bucket on first use with
        /// Descricao equal to the code.
        /// </summary>
        private static void Acumular(Dictionary<string, RegistroBaseResumo> resumo, string codigo, decimal valorContabil, decimal baseIcms, decimal valorIcms, decimal isentas, decimal outras)
        {
            // A null CFOP or state is grouped under the empty-string code, which avoids the
            // ArgumentNullException a null dictionary key would raise.
            codigo ??= "";
            if (!resumo.TryGetValue(codigo, out var registro))
                resumo[codigo] = registro = new RegistroBaseResumo { Codigo = codigo, Descricao = codigo };

            registro.ValorContabil += valorContabil;
            registro.BaseDeCalculo += baseIcms;
            registro.ValorImposto += valorIcms;
            registro.ValorIsento += isentas;
            registro.ValorOutros += outras;
        }
    }
}
