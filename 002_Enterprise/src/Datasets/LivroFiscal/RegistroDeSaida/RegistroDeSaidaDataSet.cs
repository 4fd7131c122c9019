/*
 * Builds the rows of a fiscal book of outgoing invoices for one filial, with optional ICMS
 * summaries by CFOP and by state. _InicializaFiltros wraps the raw filter object, and
 * _InicializaParametros turns those filters into header labels. _Carregar runs ConsultaBase,
 * appends inutilized standalone NF-e/NFC-e rows from AdicionarNotasFiscaisEletronicas, then passes
 * the combined string rows through AjustarListaDeRegistros. That step drops, zeroes, relabels and
 * splits rows before the summaries and series are filled. Filters must be initialised before
 * parameters or loading, because both read the Filtro properties, which stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros.ControleDeEstoque;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeSaida
{
    /// <summary>
    /// Each Adicionar call in _Carregar passes a dictionary with a value for all 24 [EhSeries]
    /// properties, keyed by nameof, so renaming a series property keeps its key in step. The
    /// [Parametro] strings are header labels, the Filtro properties hold the user's choices, and
    /// the two [SubDataset] lists hold the optional summaries.
    /// </summary>
    public class RegistroDeSaidaDataSet : Dataset<RegistroDeSaidaDataSet>
    {
        /// <summary>
        /// Most flag filters below are later compared with the literal "S", so any other value,
        /// including lowercase "s" or an empty value, counts as off. ImprimirUfDaNotaFiscal and
        /// ImprimirReducaoZ are compared with "N" instead, so for those two any value other than
        /// "N" takes the other branch.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> Oficial { get; set; }
        public FiltroIgual<string> ImprimirUfDaNotaFiscal { get; set; }
        public FiltroIgual<string> ImprimirNfDeServico { get; set; }
        /// <summary>
        /// The only value that changes behaviour in this class is 6. With it, ConsultaBase joins
        /// OBSERVALIF only to observations whose CFO is blank or null.
        /// </summary>
        public FiltroIgual<int> Modelo { get; set; }
        public FiltroIgual<string> ImprimirTotais { get; set; }
        public FiltroIgual<string> ImprimirIpiEmOutrosIcms { get; set; }
        public FiltroIgual<string> ImprimirNotasFiscaisCanceladas { get; set; }
        public FiltroIgual<string> Cfop { get; set; }
        public FiltroIgual<string> EmitirNomeDaFilial { get; set; }
        public FiltroIgual<string> SerieDaNotaFiscal { get; set; }
        public FiltroIgual<string> ImprimirResumoDeIcmsPorCfop { get; set; }
        public FiltroIgual<string> ImprimirCabecalhoEmTodasPaginas { get; set; }
        public FiltroIgual<string> MostraValorContabilDaNotaFiscalDeConsumidor { get; set; }
        public FiltroIgual<string> TratarMargemParaEncadernacao { get; set; }
        public FiltroIgual<string> ImprimirReducaoZ { get; set; }
        public FiltroIgual<string> TotalizarReducaoZPorDia { get; set; }
        public FiltroIgual<int> NumeroPaginaMapaResumoDoInicioDoPeriodo { get; set; }
        public FiltroIgual<string> ImprimirNumeroLivro { get; set; }
        public FiltroIgual<string> ConsiderarValorContabilDaSimplesRemessa { get; set; }
        public FiltroIgual<string> ImprimirResumoPorEstado { get; set; }
        public FiltroIgual<string> ImprimirNotaFiscalCanceladaComValorZerado { get; set; }
        public FiltroIgual<string> ConsiderarStDestacadoEmOutrasDeIcms { get; set; }

        /// <summary>
        /// These are filled by _InicializaParametros. The flag labels are always "Sim" or "Não".
        /// The filial, CFOP and series labels fall back to "Não" when their filter is empty.
        /// </summary>
        [Parametro]
        public string Sistema { get; set; }
        [Parametro]
        public string Caminho { get; set; }
        /// <summary>
        /// Holds either the inventory-book parameter value read for the filial or a single space.
        /// It is never left empty-initialised after _InicializaParametros runs.
        /// </summary>
        [Parametro]
        public string ParametroLivro { get; set; }
        [Parametro]
        public string ParametroFilialSelecionada { get; set; }
        [Parametro]
        public string ParametroPeriodo { get; set; }
        [Parametro]
        public string ParametroOficial { get; set; }
        [Parametro]
        public string ParametroImprimirUfDaNotaFiscal { get; set; }
        [Parametro]
        public string ParametroImprimirNfDeServico { get; set; }
        [Parametro]
        public string ParametroImprimirTotais { get; set; }
        [Parametro]
        public string ParametroImprimirIpiEmOutrosIcms { get; set; }
        [Parametro]
        public string ParametroImprimirNotasFiscaisCanceladas { get; set; }
        [Parametro]
        public string ParametroCfop { get; set; }
        [Parametro]
        public string ParametroEmitirNomeDaFilial { get; set; }
        [Parametro]
        public string ParametroSerieDaNotaFiscal { get; set; }
        [Parametro]
        public string ParametroImprimirResumoDeIcmsPorCfop { get; set; }
        [Parametro]
        public string ParametroMostraValorContabilDaNotaFiscalDeConsumidor { get; set; }
        [Parametro]
        public string ParametroImprimirReducaoZ { get; set; }
        [Parametro]
        public string ParametroTotalizarReducaoZPorDia { get; set; }
        [Parametro]
        public string ParametroImprimirNumeroLivro { get; set; }
        [Parametro]
        public string ParametroConsiderarValorContabilDaSimplesRemessa { get; set; }
        [Parametro]
        public string ParametroImprimirResumoPorEstado { get; set; }
        [Parametro]
        public string ParametroImprimirNotaFiscalCanceladaComValorZerado { get; set; }
        [Parametro]
        public string ParametroConsiderarStDestacadoEmOutrasDeIcms { get; set; }

        /// <summary>
        /// The series are created empty at construction and receive one element per Adicionar call.
        /// The first row of each note carries its values, and extra rows carry zeros or blanks
        /// where _Carregar sets them.
        /// </summary>
        [EhSeries]
        public Series<string> EspecieDocumento { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> SerieNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> NumeroNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<DateTime> DataDeEmissaoNfe { get; set; } = new Series<DateTime>();
        [EhSeries]
        public Series<string> Estado { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> ValorContabil { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> Cfo { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> BaseIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> BaseExcedente { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> AliquotaIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> ValorIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> IsentoIcmsNaoTributada { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<decimal> IsentoIcmOutros { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> TipoDeImposto { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> SituacaoNfe { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> MarcaObservacao { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> ObservacaoNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<decimal> OutroIcms { get; set; } = new Series<decimal>();
        [EhSeries]
        public Series<string> CNPJ { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> InscricaoEstadual { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> ModeloNotaFiscal { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> SegundoCfop { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> NotaFiscalTpo { get; set; } = new Series<string>();
        [EhSeries]
        public Series<string> ChaveDeAcessoNfe { get; set; } = new Series<string>();

        /// <summary>
        /// This stays null unless ImprimirResumoDeIcmsPorCfop is "S". When set, it holds one entry
        /// per distinct trimmed CFO in the order each CFO is first met.
        /// </summary>
        [SubDataset(Nome = "ResumoDeIcmsPorCfop")]
        public List<RegistroBaseResumo> ResumoDeIcmsPorCfop { get; set; }

        /// <summary>
        /// This stays null unless ImprimirResumoPorEstado is "S". When set, it holds one entry per
        /// distinct trimmed NF_ESTADO, read after AjustarListaDeRegistros has replaced it with the
        /// customer's state where applicable.
        /// </summary>
        [SubDataset(Nome = "ResumoDeIcmsPorEstado")]
        public List<RegistroBaseResumo> ResumoDeIcmsPorEstado { get; set; }

        /// <summary>
        /// This is the accumulator for one summary line. Codigo is the grouping key, Descricao is
        /// the name looked up for it, and the five decimals are running sums over every adjusted
        /// row with that key.
        /// </summary>
        public sealed class RegistroBaseResumo
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public decimal ValorContabil { get; set; }
            public decimal BaseDeCalculo { get; set; }
            public decimal ValorImposto { get; set; }
            public decimal ValorIsento { get; set; }
            public decimal ValorOutros { get; set; }
        }

        /// <summary>
        /// The filtros argument must be a FiltrosComunsRegistroSaida, because _InicializaFiltros
        /// casts it to that type.
        /// </summary>
        public RegistroDeSaidaDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            this.CodigoMenuAcesso = "2";
        }

        /// <summary>
        /// This accepts every filter combination and reports no error, so the queries run even when
        /// CodigoFilial or the dates are not set.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;

            return true;
        }

        protected override void _InicializaFiltros()
        {
            // The cast throws InvalidCastException if the base was given any other filter type.
            // Every Filtro property is replaced here, so values set before this call are lost.
            var f = (FiltrosComunsRegistroSaida)this.Filtros;
            
            this.CodigoFilial = new FiltroIgual<string>(f.CodigoFilial);
            this.DataInicial = new FiltroMaiorOuIgual<DateTime?>(f.DataInicial);
            this.DataFinal = new FiltroMenorOuIgual<DateTime?>(f.DataFinal);
            this.Oficial = new FiltroIgual<string>(f.Oficial);
            this.ImprimirUfDaNotaFiscal = new FiltroIgual<string>(f.ImprimirUfDaNotaFiscal);
            this.ImprimirNfDeServico = new FiltroIgual<string>(f.ImprimirNfDeServico);
            this.Modelo = new FiltroIgual<int>(f.Modelo);
            this.ImprimirTotais = new FiltroIgual<string>(f.ImprimirTotais);
            this.ImprimirIpiEmOutrosIcms = new FiltroIgual<string>(f.ImprimirIpiEmOutrosIcms);
            this.ImprimirNotasFiscaisCanceladas = new FiltroIgual<string>(f.ImprimirNotasFiscaisCanceladas);
            this.Cfop = new FiltroIgual<string>(f.Cfop);
            this.EmitirNomeDaFilial = new FiltroIgual<string>(f.EmitirNomeDaFilial);
            this.SerieDaNotaFiscal = new FiltroIgual<string>(f.SerieDaNotaFiscal);
            this.ImprimirResumoDeIcmsPorCfop = new FiltroIgual<string>(f.ImprimirResumoDeIcmsPorCfop);
            this.ImprimirCabecalhoEmTodasPaginas = new FiltroIgual<string>(f.ImprimirCabecalhoEmTodasPaginas);
            this.MostraValorContabilDaNotaFiscalDeConsumidor = new FiltroIgual<string>(f.MostraValorContabilDaNotaFiscalDeConsumidor);
            this.TratarMargemParaEncadernacao = new FiltroIgual<string>(f.TratarMargemParaEncadernacao);
            this.ImprimirReducaoZ = new FiltroIgual<string>(f.ImprimirReducaoZ);
            this.TotalizarReducaoZPorDia = new FiltroIgual<string>(f.TotalizarReducaoZPorDia);
            this.NumeroPaginaMapaResumoDoInicioDoPeriodo = new FiltroIgual<int>(f.NumeroPaginaMapaResumoDoInicioDoPeriodo);
            this.ImprimirNumeroLivro = new FiltroIgual<string>(f.ImprimirNumeroLivro);
            this.ConsiderarValorContabilDaSimplesRemessa = new FiltroIgual<string>(f.ConsiderarValorContabilDaSimplesRemessa);
            this.ImprimirResumoPorEstado = new FiltroIgual<string>(f.ImprimirResumoPorEstado);
            this.ImprimirNotaFiscalCanceladaComValorZerado = new FiltroIgual<string>(f.ImprimirNotaFiscalCanceladaComValorZerado);
            this.ConsiderarStDestacadoEmOutrasDeIcms = new FiltroIgual<string>(f.ConsiderarStDestacadoEmOutrasDeIcms);
        }

        /// <summary>
        /// Fills the header labels from the filters. It also does a database lookup for the book
        /// number, so the database context must already be usable.
        /// </summary>
        protected override void _InicializaParametros()
        {
            this.Sistema = "TradeWin Padrão";
            this.Caminho = "Livros Fiscais / Relatórios / Registro de Saída";

            // FiltroPreenchido decides here, so an unfilled filial prints "Não" and not a blank.
            this.ParametroFilialSelecionada = this.CodigoFilial.FiltroPreenchido()
                ? this.CodigoFilial.Valor
                : "Não";

            // Picks the period text from which ends are set. With only DataInicial set, it gives
            // "dd/MM/yyyy até __/__/____". With neither end set, it gives the fully blank
            // placeholder.
            if (this.FiltroDefinido(this.DataInicial) && this.FiltroDefinido(this.DataFinal))
                this.ParametroPeriodo = $"{this.DataInicial.Valor:dd/MM/yyyy} até {this.DataFinal.Valor:dd/MM/yyyy}";
            else if (this.FiltroDefinido(this.DataInicial))
                this.ParametroPeriodo = $"{this.DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            else if (this.FiltroDefinido(this.DataFinal))
                this.ParametroPeriodo = $"__/__/____ até {this.DataFinal.Valor:dd/MM/yyyy}";
            else
                this.ParametroPeriodo = "__/__/____ até __/__/____";

            this.ParametroLivro = string.Empty;
            // The book number is read only when both the flag is exactly "S" and a filial is
            // chosen, because the parameter is stored per filial OID. BuscarOidFilial needs the
            // filial to exist in FILIALCAD.
            if (this.ImprimirNumeroLivro.Valor == "S" && this.CodigoFilial.FiltroPreenchido())
            {
                this.ParametroLivro = ParametroLivroAtualRegistroInventario(this.dbContext, this.BuscarOidFilial(this.dbContext, this.CodigoFilial.Valor));
            }
            else
            {
                // A single space, not an empty string, is what the header receives when no book
                // number is shown.
                this.ParametroLivro = " ";
            }

            this.ParametroCfop = this.Cfop.FiltroPreenchido()
                ? this.Cfop.Valor
                : "Não";

            this.ParametroSerieDaNotaFiscal = this.SerieDaNotaFiscal.FiltroPreenchido()
                ? this.SerieDaNotaFiscal.Valor
                : "Não";
            // Each flag label is "Sim" only when the filter is filled and its value is exactly
            // "S". Anything else, including lowercase "s", gives "Não".
            this.ParametroOficial = this.Oficial.FiltroPreenchido() && this.Oficial.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirUfDaNotaFiscal = this.ImprimirUfDaNotaFiscal.FiltroPreenchido() && this.ImprimirUfDaNotaFiscal.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirNfDeServico = this.ImprimirNfDeServico.FiltroPreenchido() && this.ImprimirNfDeServico.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirTotais = this.ImprimirTotais.FiltroPreenchido() && this.ImprimirTotais.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirIpiEmOutrosIcms = this.ImprimirIpiEmOutrosIcms.FiltroPreenchido() && this.ImprimirIpiEmOutrosIcms.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirNotasFiscaisCanceladas = this.ImprimirNotasFiscaisCanceladas.FiltroPreenchido() && this.ImprimirNotasFiscaisCanceladas.Valor == "S" ? "Sim" : "Não";
            this.ParametroEmitirNomeDaFilial = this.EmitirNomeDaFilial.FiltroPreenchido() && this.EmitirNomeDaFilial.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirResumoDeIcmsPorCfop = this.ImprimirResumoDeIcmsPorCfop.FiltroPreenchido() && this.ImprimirResumoDeIcmsPorCfop.Valor == "S" ? "Sim" : "Não";
            this.ParametroMostraValorContabilDaNotaFiscalDeConsumidor = this.MostraValorContabilDaNotaFiscalDeConsumidor.FiltroPreenchido() && this.MostraValorContabilDaNotaFiscalDeConsumidor.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirReducaoZ = this.ImprimirReducaoZ.FiltroPreenchido() && this.ImprimirReducaoZ.Valor == "S" ? "Sim" : "Não";
            this.ParametroTotalizarReducaoZPorDia = this.TotalizarReducaoZPorDia.FiltroPreenchido() && this.TotalizarReducaoZPorDia.Valor == "S" ? "Sim" : "Não";
            
            this.ParametroImprimirNumeroLivro = this.ImprimirNumeroLivro.FiltroPreenchido() && this.ImprimirNumeroLivro.Valor == "S" ? "Sim" : "Não";
            this.ParametroConsiderarValorContabilDaSimplesRemessa = this.ConsiderarValorContabilDaSimplesRemessa.FiltroPreenchido() && this.ConsiderarValorContabilDaSimplesRemessa.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirResumoPorEstado = this.ImprimirResumoPorEstado.FiltroPreenchido() && this.ImprimirResumoPorEstado.Valor == "S" ? "Sim" : "Não";
            this.ParametroImprimirNotaFiscalCanceladaComValorZerado = this.ImprimirNotaFiscalCanceladaComValorZerado.FiltroPreenchido() && this.ImprimirNotaFiscalCanceladaComValorZerado.Valor == "S" ? "Sim" : "Não";
            this.ParametroConsiderarStDestacadoEmOutrasDeIcms = this.ConsiderarStDestacadoEmOutrasDeIcms.FiltroPreenchido() && this.ConsiderarStDestacadoEmOutrasDeIcms.Valor == "S" ? "Sim" : "Não";
        }

        /// <summary>
        /// Loads all report data. The order of the first three steps matters.
        /// AdicionarNotasFiscaisEletronicas must run before AjustarListaDeRegistros, because the
        /// appended NF-e rows do not select MARCAOBS, OBSNF or TIPOIMPOSTO, and only the adjustment
        /// step sets those keys. The summaries and series must then read the adjusted list, not the
        /// raw one. The method always reports success, so query or conversion failures surface as
        /// exceptions.
        /// </summary>
        public override ResultadoOperacao<RegistroDeSaidaDataSet> _Carregar()
        {
            string sql = this.ConsultaBase() ?? "";

            var resultado = ExecutarSQL.Dict(sql, this.dbContext);

            // The NF-e rows are added after the base rows and the list is not sorted again. The
            // combined list is therefore ordered by date and number within each block, not
            // overall.
            resultado = this.AdicionarNotasFiscaisEletronicas(resultado, this.dbContext);

            resultado = this.AjustarListaDeRegistros(resultado);

            // Builds the CFOP summary from the adjusted rows. It runs one description query per
            // row, not per distinct CFOP, so the number of queries grows with the row count.
            if (ImprimirResumoDeIcmsPorCfop.Valor == "S")
            {
                ResumoDeIcmsPorCfop = new List<RegistroBaseResumo>();

                foreach (var resultadoItens in resultado)
                {
                    var cfop = resultadoItens["CFO"]?.Trim();
                    var descricao = string.Empty;
                    // The CFO is quoted through EscaparSql. When no CADACFOCAD row matches, the
                    // description becomes "CFOP não encontrado" and the amounts are still summed.
                    Dictionary<string, string> resultadoSqlCfop = ExecutarSQL.Dict($@"select DESCCFO from CADACFOCAD where cfo = '{EscaparSql(cfop)}'",dbContext).FirstOrDefault();

                    if (resultadoSqlCfop != null)
                    {
                        descricao = resultadoSqlCfop["DESCCFO"];
                    }
                    else
                    {
                        descricao = "CFOP não encontrado";
                    }

                    // Empty amount strings count as zero, so rows produced by the IPI split (which
                    // carry "0.00" for the ICMS columns and NF_VALCONTAB) add nothing to these
                    // sums.
                    var valorContabil = string.IsNullOrEmpty(resultadoItens["NF_VALCONTAB"]) ? 0 : Convert.ToDecimal(resultadoItens["NF_VALCONTAB"]);
                    var baseDeCalculo = string.IsNullOrEmpty(resultadoItens["BASEICM"]) ? 0 : Convert.ToDecimal(resultadoItens["BASEICM"]);
                    var valorDeImposto = string.IsNullOrEmpty(resultadoItens["VALICM"]) ? 0 : Convert.ToDecimal(resultadoItens["VALICM"]);
                    var valorDeIsenta = string.IsNullOrEmpty(resultadoItens["VALSEMICM"]) ? 0 : Convert.ToDecimal(resultadoItens["VALSEMICM"]);
                    var valorDeOutros = string.IsNullOrEmpty(resultadoItens["ISENTOICMOUTRAS"]) ? 0 : Convert.ToDecimal(resultadoItens["ISENTOICMOUTRAS"]);
                    var novoCfop = true;

                    // This is a linear search for an entry with the same code. For example, two
                    // rows with the same CFO and NF_VALCONTAB of 100.00 and 50.00 give one entry
                    // whose ValorContabil is 150.00, and its description is overwritten by the
                    // latest lookup. The VALICM5 rows from the adjustment step carry a blanked
                    // CFO, so their tax is grouped apart from the note's real CFO.
                    foreach (var cfopAtual in ResumoDeIcmsPorCfop)
                    {
                        if (cfopAtual.Codigo == cfop)
                        {
                            novoCfop = false;
                            cfopAtual.Codigo = cfop;
                            cfopAtual.Descricao = descricao;
                            cfopAtual.ValorContabil += valorContabil;
                            cfopAtual.BaseDeCalculo += baseDeCalculo;
                            cfopAtual.ValorImposto += valorDeImposto;
                            cfopAtual.ValorIsento += valorDeIsenta;
                            cfopAtual.ValorOutros += valorDeOutros;
                        }
                    }

                    if (novoCfop)
                    {
                        var cfopResumo = new RegistroBaseResumo();
                        cfopResumo.Codigo = cfop;
                        cfopResumo.Descricao = descricao;
                        cfopResumo.ValorContabil = valorContabil;
                        cfopResumo.BaseDeCalculo = baseDeCalculo;
                        cfopResumo.ValorImposto = valorDeImposto;
                        cfopResumo.ValorIsento = valorDeIsenta;
                        cfopResumo.ValorOutros = valorDeOutros;
                        ResumoDeIcmsPorCfop.Add(cfopResumo);
                    }

                }
            }

            // This mirrors the CFOP summary but is keyed by the adjusted NF_ESTADO and described
            // from PROVINCIA_R. An unknown state gets "Estado não encontrado".
            if (ImprimirResumoPorEstado.Valor == "S")
            {
                ResumoDeIcmsPorEstado = new List<RegistroBaseResumo>();

                foreach (var resultadoItens in resultado)
                {
                    var estado = resultadoItens["NF_ESTADO"]?.Trim();
                    var descricao = string.Empty;
                    Dictionary<string, string> resultadoSqlSiglaEstado = ExecutarSQL.Dict($@"select NOME from PROVINCIA_R where SIGLA = '{EscaparSql(estado)}'", dbContext).FirstOrDefault();

                    if (resultadoSqlSiglaEstado != null)
                    {
                        descricao = resultadoSqlSiglaEstado["NOME"];
                    }
                    else
                    {
                        descricao = "Estado não encontrado";
                    }

                    var valorContabil = string.IsNullOrEmpty(resultadoItens["NF_VALCONTAB"]) ? 0 : Convert.ToDecimal(resultadoItens["NF_VALCONTAB"]);
                    var baseDeCalculo = string.IsNullOrEmpty(resultadoItens["BASEICM"]) ? 0 : Convert.ToDecimal(resultadoItens["BASEICM"]);
                    var valorDeImposto = string.IsNullOrEmpty(resultadoItens["VALICM"]) ? 0 : Convert.ToDecimal(resultadoItens["VALICM"]);
                    var valorDeIsenta = string.IsNullOrEmpty(resultadoItens["VALSEMICM"]) ? 0 : Convert.ToDecimal(resultadoItens["VALSEMICM"]);
                    var valorDeOutros = string.IsNullOrEmpty(resultadoItens["ISENTOICMOUTRAS"]) ? 0 : Convert.ToDecimal(resultadoItens["ISENTOICMOUTRAS"]);
                    var novoEstado = true;

                    foreach (var estadoAtual in ResumoDeIcmsPorEstado)
                    {
                        if (estadoAtual.Codigo == estado)
                        {
                            novoEstado = false;
                            estadoAtual.Codigo = estado;
                            estadoAtual.Descricao = descricao;
                            estadoAtual.ValorContabil += valorContabil;
                            estadoAtual.BaseDeCalculo += baseDeCalculo;
                            estadoAtual.ValorImposto += valorDeImposto;
                            estadoAtual.ValorIsento += valorDeIsenta;
                            estadoAtual.ValorOutros += valorDeOutros;
                        }
                    }

                    if (novoEstado)
                    {
                        var estadoResumo = new RegistroBaseResumo();
                        estadoResumo.Codigo = estado;
                        estadoResumo.Descricao = descricao;
                        estadoResumo.ValorContabil = valorContabil;
                        estadoResumo.BaseDeCalculo = baseDeCalculo;
                        estadoResumo.ValorImposto = valorDeImposto;
                        estadoResumo.ValorIsento = valorDeIsenta;
                        estadoResumo.ValorOutros = valorDeOutros;
                        ResumoDeIcmsPorEstado.Add(estadoResumo);
                    }
                }
            }

            // numeronotafiscal holds the previous row's note number for the SegundoCfop marker.
            // notasFiscaisGlobal collects every note number seen, so the accounting value is
            // counted once per number.
            string cfop2 = string.Empty;
            string numeronotafiscal = string.Empty;
            var notasFiscaisGlobal = new HashSet<string>();

            foreach (var resultadoItens in resultado)
            {
                string notaAnterior = numeronotafiscal;
                numeronotafiscal = resultadoItens["NF_NUMNOTA"]?.Trim();

                // The base query returns one row per CFO of a note, and the adjustment step adds
                // more rows per note. So only the first row of a given note number carries
                // NF_VALCONTAB, and later rows get 0.00. The key is the trimmed number alone, so
                // notes from different series or from the appended NF-e block that share a number
                // also count as repeats.
                bool hasDuplicate = notasFiscaisGlobal.Contains(numeronotafiscal);
                var valorContabil = hasDuplicate ? 0.00m : Convert.ToDecimal(resultadoItens["NF_VALCONTAB"]);

                notasFiscaisGlobal.Add(numeronotafiscal);

                // cfop2 is empty only on the first iteration, so the outer else handles just the
                // first row. After that, a row gets "*" when its note number equals the previous
                // row's. For example, numbers 10, 10, 11 give "-", "*", "-".
                if (!string.IsNullOrEmpty(cfop2))
                {
                    if (notaAnterior?.Trim() == resultadoItens["NF_NUMNOTA"]?.Trim())
                    {
                        cfop2 = "*";
                    }
                    else
                    {
                        cfop2 = "-";
                    }
                }
                else
                {
                    cfop2 = "-";
                }

                // IPI rows, made by the adjustment step, take their exempt amount from VALSEMIPI.
                // All other rows use VALSEMICM.
                decimal? semIcmsIpi = resultadoItens["TIPOIMPOSTO"] == "IPI" ? Convert.ToDecimal(resultadoItens["VALSEMIPI"]) : Convert.ToDecimal(resultadoItens["VALSEMICM"]);

                // This is the main series row. For rows marked IPI, the tax, base and "other"
                // columns switch to their IPI columns, while the ICMS rows use the ICMS columns.
                // IsentoIcmOutros and DataDeEmissaoNfe become null when their strings are empty.
                Adicionar(new Dictionary<string, object>
                {
                    {nameof(this.ValorContabil), valorContabil},
                    {nameof(this.NumeroNotaFiscal),  resultadoItens["NF_NUMNOTA"]?.Trim()},
                    {nameof(this.EspecieDocumento),  resultadoItens["NF_ESPDOC"]?.Trim()},
                    {nameof(this.SerieNotaFiscal),  resultadoItens["NF_SERIE"]?.Trim()},
                    {nameof(this.Estado),  resultadoItens["NF_ESTADO"]?.Trim()},
                    {nameof(this.Cfo),  resultadoItens["CFO"]?.Trim()},
                    {nameof(this.AliquotaIcms),  Convert.ToDecimal(resultadoItens["ALQICM"])},
                    {nameof(this.ValorIcms),  resultadoItens["TIPOIMPOSTO"] == "IPI" ? Convert.ToDecimal(resultadoItens["VALIPI"]) : Convert.ToDecimal(resultadoItens["VALICM"])},
                    {nameof(this.BaseIcms),  resultadoItens["TIPOIMPOSTO"] == "IPI" ? Convert.ToDecimal(resultadoItens["BASEIPI"]) : Convert.ToDecimal(resultadoItens["BASEICM"])},
                    {nameof(this.BaseExcedente),  Convert.ToDecimal(resultadoItens["BASEEXCEDENTE"])},
                    {nameof(this.IsentoIcmsNaoTributada),  semIcmsIpi},
                    {nameof(this.IsentoIcmOutros),  !string.IsNullOrEmpty(resultadoItens["ISENTOICMOUTRAS"]) ? Convert.ToDecimal(resultadoItens["ISENTOICMOUTRAS"]) : (decimal?)null},
                    {nameof(this.DataDeEmissaoNfe),  !string.IsNullOrEmpty(resultadoItens["NF_DTEMIS"]) ? Convert.ToDateTime(resultadoItens["NF_DTEMIS"]) : (DateTime?)null},
                    {nameof(this.TipoDeImposto), resultadoItens["TIPOIMPOSTO"]?.Trim()},
                    {nameof(this.MarcaObservacao), resultadoItens["MARCAOBS"]?.Trim()},
                    {nameof(this.ObservacaoNotaFiscal), resultadoItens["OBSNF"]},
                    {nameof(this.SituacaoNfe), resultadoItens["NF_SITUACAONFE"]?.Trim()},
                    {nameof(this.OutroIcms),  resultadoItens["TIPOIMPOSTO"] == "IPI" ? Convert.ToDecimal(resultadoItens["OUTRIPI"]) : Convert.ToDecimal(resultadoItens["OUTRICM"])},
                    {nameof(this.CNPJ), resultadoItens["CGC"]?.Trim()},
                    {nameof(this.InscricaoEstadual), resultadoItens["INSCRICAO"]?.Trim()},
                    {nameof(this.ModeloNotaFiscal), resultadoItens["MODELONF"]?.Trim()},
                    {nameof(this.SegundoCfop), cfop2},
                    {nameof(this.NotaFiscalTpo), resultadoItens["NF_TPO"]?.Trim()},
                    { nameof(ChaveDeAcessoNfe), resultadoItens["CHAVEDEACESSONFE"]?.Trim()}
                });

                // A positive second ICMS base adds a row for the second rate, with a blank note
                // number, zero accounting and exempt values, and SegundoCfop "*". IPI and VALICM5
                // rows carry BASEICM2 "0.00", so only the main ICMS row of a note can produce this
                // extra row.
                if (Convert.ToDecimal(resultadoItens["BASEICM2"]) > 0)
                {
                    Adicionar(new Dictionary<string, object>
                    {
                        {nameof(this.ValorContabil), 0m},
                        {nameof(this.NumeroNotaFiscal),  " "},
                        {nameof(this.EspecieDocumento),  resultadoItens["NF_ESPDOC"]?.Trim()},
                        {nameof(this.SerieNotaFiscal),  resultadoItens["NF_SERIE"]?.Trim()},
                        {nameof(this.Estado),  resultadoItens["NF_ESTADO"]?.Trim()},
                        {nameof(this.Cfo),  resultadoItens["CFO"]?.Trim()},
                        {nameof(this.AliquotaIcms),  Convert.ToDecimal(resultadoItens["ALQICM2"])},
                        {nameof(this.ValorIcms),  Convert.ToDecimal(resultadoItens["VALICM2"])},
                        {nameof(this.BaseIcms),  Convert.ToDecimal(resultadoItens["BASEICM2"])},
                        {nameof(this.BaseExcedente),  Convert.ToDecimal(resultadoItens["BASEEXCEDENTE"])},
                        {nameof(this.IsentoIcmsNaoTributada),  0m},
                        {nameof(this.IsentoIcmOutros),  !string.IsNullOrEmpty(resultadoItens["ISENTOICMOUTRAS"]) ? Convert.ToDecimal(resultadoItens["ISENTOICMOUTRAS"]) : (decimal?)null},
                        {nameof(this.DataDeEmissaoNfe),  !string.IsNullOrEmpty(resultadoItens["NF_DTEMIS"]) ? Convert.ToDateTime(resultadoItens["NF_DTEMIS"]) : (DateTime?)null},
                        {nameof(this.TipoDeImposto), resultadoItens["TIPOIMPOSTO"]?.Trim()},
                        {nameof(this.MarcaObservacao), resultadoItens["MARCAOBS"]?.Trim()},
                        {nameof(this.ObservacaoNotaFiscal), resultadoItens["OBSNF"]},
                        {nameof(this.SituacaoNfe), resultadoItens["NF_SITUACAONFE"]?.Trim()},
                        {nameof(this.OutroIcms),  Convert.ToDecimal(resultadoItens["OUTRICM"])},
                        {nameof(this.CNPJ), resultadoItens["CGC"]?.Trim()},
                        {nameof(this.InscricaoEstadual), resultadoItens["INSCRICAO"]?.Trim()},
                        {nameof(this.ModeloNotaFiscal), resultadoItens["MODELONF"]?.Trim()},
                        {nameof(this.SegundoCfop), "*"},
                        {nameof(this.NotaFiscalTpo), resultadoItens["NF_TPO"]?.Trim()},
                        { nameof(ChaveDeAcessoNfe), resultadoItens["CHAVEDEACESSONFE"]?.Trim()}
                    });
                }
            }

            return ResultadoOperacao<RegistroDeSaidaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Returns a new list made from the surviving rows. The row dictionaries are modified in
        /// place, so the input list shares those changed objects. A row can also become up to three
        /// output rows: the ICMS row, an IPI row and a VALICM5 row.
        /// </summary>
        private List<Dictionary<string, string>> AjustarListaDeRegistros(List<Dictionary<string, string>> resultado)
        {
            var resultado2 = new List<Dictionary<string, string>>();

            // Removes rows with NF_FAT "1", NF_FLAGEMIT "0", no cancellation date, and a trimmed
            // situation other than "D" and "T". Each key is checked with ContainsKey first, so a
            // row missing any of these columns is kept. This changes the caller's list.
            resultado.RemoveAll(item => item.ContainsKey("NF_FAT") && item["NF_FAT"] == "1" &&
                                        item.ContainsKey("NF_FLAGEMIT") && item["NF_FLAGEMIT"] == "0" &&
                                        item.ContainsKey("NF_DTCANCEL") && string.IsNullOrWhiteSpace(item["NF_DTCANCEL"]) &&
                                        item.ContainsKey("NF_SITUACAONFE") && item["NF_SITUACAONFE"]?.Trim() != "D" && item["NF_SITUACAONFE"]?.Trim() != "T");


            foreach (var resultadoItens in resultado)
            {
                // When the flag is "N", NF_ESTADO stays as stored on the invoice. Any other value
                // triggers the customer-state lookup below.
                if (this.ImprimirUfDaNotaFiscal.Valor == "N")
                {
                    if ((resultadoItens["NF_TPO"] != "3") && (string.IsNullOrEmpty(resultadoItens["NF_CODCLIE"])))
                    {
                        resultadoItens["NF_ESTADO"] = resultadoItens["NF_ESTADO"];
                    }
                }
                else
                {
                    string NUMORD = resultadoItens["NF_NUMORD"];
                    string codigoChavePessoa = resultadoItens["NF_CODCLIE"];

                    // An empty customer code, or the codes "0" and "7", keep the invoice's own
                    // state without a lookup.
                    if (string.IsNullOrEmpty(codigoChavePessoa) || codigoChavePessoa == "0" || codigoChavePessoa == "7")
                    {
                        resultadoItens["NF_ESTADO"] = resultadoItens["NF_ESTADO"];
                    }
                    else
                    {
                        // codigoChavePessoa and, below, NUMORD are placed into the SQL without
                        // quotes, so they must be numeric text for these queries to parse. Only
                        // the first matching address row is used.
                        Dictionary<string, string> resultadoSql = ExecutarSQL.Dict($@"SELECT SIGLA 
                                                FROM PROVINCIA P, CIDADE C, ENDERECO E, classificacao cl 
                                                where e.rcidade = c.oid and c.rprovincia = p.oid and e.ritem = {codigoChavePessoa} and (cl.ritem = e.oid 
                                                  and cl.rcategoria = 1068)", dbContext).FirstOrDefault();

                        var txtUfCli = resultadoSql == null ? "" : resultadoSql["SIGLA"]?.Trim();

                        // An empty result or the value "(I" falls back to ComplnfFat.ESTADO for
                        // the same order number. If that also finds no row, the invoice's state is
                        // kept.
                        if (string.IsNullOrEmpty(txtUfCli) || txtUfCli == "(I")
                        {
                            resultadoSql = ExecutarSQL.Dict($@"Select ESTADO from ComplnfFat where NumORd = {NUMORD}", dbContext).FirstOrDefault();
                            resultadoItens["NF_ESTADO"] = resultadoSql == null ? resultadoItens["NF_ESTADO"] : resultadoSql["ESTADO"];
                        }
                        else
                        {
                            resultadoItens["NF_ESTADO"] = txtUfCli;
                        }
                    }
                }

                // The observation text starts as the observation when OBS_TIPO is "S", otherwise
                // "-". The following block sets the same text again and sets the "*" marker for
                // that case.
                string tpo = resultadoItens["OBS_TIPO"] == "S" ? resultadoItens["OBS_OBSERVACAO"] : "-";

                resultadoItens["MARCAOBS"] = "-";

                if (resultadoItens["OBS_TIPO"] == "S")
                {
                    resultadoItens["MARCAOBS"] = "*";
                    tpo = resultadoItens["OBS_OBSERVACAO"];
                }


                // A row reaches the output only if this stays true. The invoiced, not-emitted
                // inutilized check and the Reducao Z check below are the two places that clear it.
                var colocouCanceladas = true;
                // Cancellation is detected by situation "D", situation "I", or a non-empty
                // cancellation date. For example, OBS_TIPO " " with situation "D" gives OBSNF
                // "NOTA FISCAL CANCELADA " and marker "*". With an existing observation, the text
                // is appended after it.
                if (resultadoItens["NF_SITUACAONFE"]?.Trim() == "D" || resultadoItens["NF_SITUACAONFE"]?.Trim() == "I" || !string.IsNullOrEmpty(resultadoItens["NF_DTCANCEL"]))
                {
                    resultadoItens["MARCAOBS"] = "*";
                    tpo = tpo == "-" ? "NOTA FISCAL CANCELADA " : tpo + " NOTA FISCAL CANCELADA ";
                }
                // Situation "T" appends "NOTA FISCAL INUTILIZADA ". A row matching both checks,
                // such as "T" with a cancellation date, ends up with both phrases.
                if (resultadoItens["NF_SITUACAONFE"]?.Trim() == "T")
                {
                    resultadoItens["MARCAOBS"] = "*";
                    tpo = tpo == "-" ? "NOTA FISCAL INUTILIZADA " : tpo + "NOTA FISCAL INUTILIZADA ";
                }
                resultadoItens["OBSNF"] = tpo;

                // Rows in situation "D" or "T", and rows whose untrimmed situation is "S" when
                // ImprimirNotaFiscalCanceladaComValorZerado is "S", have all their amounts set to
                // "0.00". Everything downstream, including the summaries and the series, then
                // treats them as zero-valued lines.
                if ((resultadoItens["NF_SITUACAONFE"]?.Trim() == "D" || resultadoItens["NF_SITUACAONFE"]?.Trim() == "T") || 
                    (this.ImprimirNotaFiscalCanceladaComValorZerado.Valor == "S" && resultadoItens["NF_SITUACAONFE"] == "S"))
                {
                    resultadoItens["NF_VALCONTAB"] = "0.00";
                    resultadoItens["BASEICM"] = "0.00";
                    resultadoItens["BASEICM2"] = "0.00";
                    resultadoItens["BASEICM3"] = "0.00";
                    resultadoItens["BASEICM4"] = "0.00";
                    resultadoItens["BASEICM5"] = "0.00";
                    resultadoItens["ALQICM"] = "0.00";
                    resultadoItens["ALQICM2"] = "0.00";
                    resultadoItens["ALQICM3"] = "0.00";
                    resultadoItens["ALQICM4"] = "0.00";
                    resultadoItens["ALQICM5"] = "0.00";
                    resultadoItens["VALICM"] = "0.00";
                    resultadoItens["VALICM2"] = "0.00";
                    resultadoItens["VALICM3"] = "0.00";
                    resultadoItens["VALICM4"] = "0.00";
                    resultadoItens["VALICM5"] = "0.00";
                    resultadoItens["OUTRICM"] = "0.00";
                    resultadoItens["VALSEMICM"] = "0.00";
                    resultadoItens["BASEIPI"] = "0.00";
                    resultadoItens["ALIQIPI"] = "0.00";
                    resultadoItens["VALIPI"] = "0.00";
                    resultadoItens["OUTRIPI"] = "0.00";
                    resultadoItens["VALSEMIPI"] = "0.00";
                    resultadoItens["VALSUBSTRI"] = "0.00";
                    resultadoItens["VALTRIBDIF"] = "0.00";
                    resultadoItens["PERCSUBST"] = "0.00";
                    resultadoItens["BASESTRIB"] = "0.00";
                    resultadoItens["OBSVALORIPI"] = "0.00";
                }

                // These values are read after the zeroing step, so zeroed rows start from OUTRICM
                // 0. An empty string counts as zero. For example, OUTRICM 10.00 with OBSVALSUBSTRI
                // 2.50 is stored back as "12.50" when the ST flag is "S".
                var outroIcms = !string.IsNullOrEmpty(resultadoItens["OUTRICM"]) ? Convert.ToDecimal(resultadoItens["OUTRICM"]) : 0;
                var observacaoValorDeSubstituicaoTributaria = !string.IsNullOrEmpty(resultadoItens["OBSVALSUBSTRI"]) ? Convert.ToDecimal(resultadoItens["OBSVALSUBSTRI"]) : 0;

                if (this.ConsiderarStDestacadoEmOutrasDeIcms.Valor == "S")
                {
                    resultadoItens["OUTRICM"] = (outroIcms + observacaoValorDeSubstituicaoTributaria).ToString();
                }


                // Both writes use outroIcms and the substitution value read before either
                // assignment, so when both conditions hold the stored sum is the same, not
                // doubled.
                if (this.ConsiderarStDestacadoEmOutrasDeIcms.Valor == "S" && observacaoValorDeSubstituicaoTributaria > 0)
                {
                    resultadoItens["OUTRICM"] = (outroIcms + observacaoValorDeSubstituicaoTributaria).ToString();
                }

                // Rows whose species is "MR" get a species derived from MODELONF: 55 becomes NFE,
                // 65 NFC, 59 CFE, 57 or 67 CTE, 2C CF, and 01 NF. Other models keep "MR".
                if (resultadoItens["MODELONF"] == "55" && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "NFE";
                }

                if (resultadoItens["MODELONF"] == "65" && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "NFC";
                }

                if (resultadoItens["MODELONF"] == "59" && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "CFE";
                }

                if ((resultadoItens["MODELONF"] == "57" || resultadoItens["MODELONF"] == "67") && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "CTE";
                }

                if (resultadoItens["MODELONF"] == "2C" && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "CF";
                }

                if (resultadoItens["MODELONF"] == "01" && resultadoItens["NF_ESPDOC"] == "MR")
                {
                    resultadoItens["NF_ESPDOC"] = "NF";
                }

                // Invoiced, not-emitted rows in situation "T" are dropped. NF_FAT and NF_FLAGEMIT
                // go through Convert.ToInt32, so they must hold integer text. The "D" test is
                // already implied by the "T" equality.
                if (Convert.ToInt32(resultadoItens["NF_FAT"]) == 1 &&
                    Convert.ToInt32(resultadoItens["NF_FLAGEMIT"]) == 0 && resultadoItens["NF_SITUACAONFE"] != "D" &&
                    resultadoItens["NF_SITUACAONFE"] == "T")
                {
                    colocouCanceladas = false;
                }

                // When Reducao Z is not printed and a filial is chosen, rows whose TPO equals the
                // filial's TPO_REDUCAOZ parameter are dropped. The filial, parameter and TPO
                // lookups are repeated for every row.
                if (this.ImprimirReducaoZ.Valor == "N" && !string.IsNullOrEmpty(this.CodigoFilial.Valor))
                {
                    string filSql = @"SELECT OID
                                 FROM FILIAL_R
                                 WHERE CODIGO = '" + EscaparSql(this.CodigoFilial.Valor) + "'";

                    var resultadoSql = ExecutarSQL.Dict(filSql, dbContext).FirstOrDefault();
                    // The filial code must exist in FILIAL_R, otherwise indexing the missing
                    // result throws before any row is kept.
                    int oidFilial = Convert.ToInt32(resultadoSql["OID"]);

                    string param = ParametroOrcamentoReducaoZ(this.dbContext, oidFilial)?.ToString();
                    // If the parameter is absent or empty, no row is dropped by this rule. Its
                    // value is placed into the TPO_R query as an OID without quotes.
                    if (!string.IsNullOrEmpty(param))
                    {
                        var tpoSql = @"SELECT HIERARQUIANUMERO AS TPO
                                 FROM TPO_R
                                 WHERE OID = " + param;

                        resultadoSql = ExecutarSQL.Dict(tpoSql, dbContext).FirstOrDefault();

                        if (resultadoItens["NF_TPO"] == resultadoSql["TPO"])
                        {
                            colocouCanceladas = false;
                        }
                    }
                }
                
                // Every kept row is labelled ICMS and added first. The IPI and VALICM5 copies that
                // may follow are independent dictionaries copied from it, so editing them does not
                // change the ICMS row.
                if (colocouCanceladas)
                {
                    resultadoItens["TIPOIMPOSTO"] = "ICMS";
                    resultado2.Add(resultadoItens);

                    var baseIpi = Convert.ToDecimal(resultadoItens["BASEIPI"]);
                    var valorIpi = Convert.ToDecimal(resultadoItens["VALIPI"]);
                    var valorSemIpi = Convert.ToDecimal(resultadoItens["VALSEMIPI"]);
                    var outraIcms5 = Convert.ToDecimal(resultadoItens["VALICM5"]);

                    // Any positive IPI base, value or exempt amount adds an IPI row. That row
                    // zeroes the ICMS columns and NF_VALCONTAB so the accounting value and ICMS
                    // totals are not counted twice, and it keeps the IPI columns for _Carregar to
                    // display.
                    if (baseIpi > 0 || valorIpi > 0 || valorSemIpi > 0)
                    {
                        Dictionary<string, string> dc = new Dictionary<string, string>(resultadoItens)
                        {
                            ["TIPOIMPOSTO"] = "IPI",
                            ["BASEICM"] = "0.00",
                            ["BASEICM2"] = "0.00",
                            ["VALICM"] = "0.00",
                            ["VALSEMICM"] = "0.00",
                            ["ISENTOICMOUTRAS"] = "0.00",
                            ["BASEIPI"] = resultadoItens["BASEIPI"],
                            ["VALIPI"] = resultadoItens["VALIPI"],
                            ["VALSEMIPI"] = resultadoItens["VALSEMIPI"],
                            ["OUTRIPI"] = resultadoItens["OUTRIPI"],
                            ["OUTRICM"] = "0.00",
                            ["NF_VALCONTAB"] = "0.00"
                        };

                        resultado2.Add(dc);
                    }

                    // A positive VALICM5 adds a row that shows that amount as the ICMS value, with
                    // zero base, rate, accounting value and a blank CFO. BASEICM2 is zeroed here,
                    // so _Carregar adds no second-rate row for it.
                    if (outraIcms5 > 0)
                    {
                        var dic = new Dictionary<string, string>(resultadoItens)
                        {
                            ["BASEICM"] = "0.00",
                            ["BASEICM2"] = "0.00",
                            ["ALQICM"] = "0.00",
                            ["VALICM"] = resultadoItens["VALICM5"],
                            ["VALSEMICM"] = "0.00",
                            ["ISENTOICMOUTRAS"] = "0.00",
                            ["OUTRICM"] = "0.00",
                            ["CFO"] = "",
                            ["NF_VALCONTAB"] = "0.00"
                        };
                        resultado2.Add(dic);
                    }
                }
            }

            return resultado2;
        }

        /// <summary>
        /// Appends to the given list and returns that same list. It adds NF-e and NFC-e invoices
        /// that were inutilized outside a normal sale, identified by model 55 or 65, CFO '0000',
        /// type '24', situation 'T' and the two avulsa observations. It uses the same filial, date,
        /// CFOP and series filters as ConsultaBase.
        /// </summary>
        private List<Dictionary<string, string>> AdicionarNotasFiscaisEletronicas(List<Dictionary<string, string>> resultado, EnterpriseDBContext dbContext) 
        {
            var periodo = string.Empty;

            // The date conditions are joined with AND after the fixed WHERE clauses. When neither
            // date is set, no period restriction applies.
            if (this.DataInicial.FiltroPreenchido())
            {
                periodo = $" and {this.DataInicial.ToSqlWhere("NF.DTEMIS")} ";
            }

            if (this.DataFinal.FiltroPreenchido())
            {
                periodo = periodo + $" AND {this.DataFinal.ToSqlWhere("NF.DTEMIS")} ";
            }

            // Observation text comes from the inutilization justification for model 55 and from
            // the complement's justification otherwise. OBS_TIPO is a space, so these rows are
            // never marked "S" by type and receive the inutilized text later. A present access key
            // is returned prefixed with "CHAVE: ".
            string sql = $@"SELECT NF.VALCONTAB NF_VALCONTAB,
                                       NF.NUMNOTA NF_NUMNOTA,
                                       NF.ESPDOC NF_ESPDOC,
                                       NF.SERIE NF_SERIE,
                                       NF.DTEMIS NF_DTEMIS,
                                       NF.CODCLIE NF_CODCLIE,
                                       NF.FILTRANSF NF_FILTRANSF,
                                       NF.ESTADO NF_ESTADO, NF.ICMSIPI NF_ICMSIPI,
                                       (CASE WHEN NF.MODELONF = '55'
                                             THEN ISNULL(DNFE.JUSTIFICATIVAINUTILIZACAO,' ')
                                             ELSE ISNULL(CNF.JUSTIFICATIVA,' ')
                                        END) OBS_OBSERVACAO,
                                       ' ' OBS_OBSERVNFCF,
                                       ' ' OBS_TIPO,
	                                   CFO.CFO,
                                       CFO.CODNATOP,
                                       CFO.BASEICM,
                                       CFO.BASEICM2,
                                       CFO.BASEICM3,
                                       CFO.BASEICM4,
                                       CFO.BASEICM5,
                                       CFO.ALQICM,
                                       CFO.ALQICM2,
                                       CFO.ALQICM3,
                                       CFO.ALQICM4,
                                       CFO.ALQICM5,
                                       CFO.VALICM,
                                       CFO.VALICM2,
                                       CFO.VALICM3,
                                       CFO.VALICM4,
                                       CFO.VALICM5,
                                       CFO.OUTRICM,
                                       CFO.VALSEMICM,
                                       CFO.BASEIPI,
                                       CFO.ALIQIPI,
                                       CFO.VALIPI,
                                       CFO.OUTRIPI,
                                       CFO.VALSEMIPI,
                                       CFO.VALSUBSTRI,
                                       CFO.VALTRIBDIF,
                                       CFO.PERCSUBST,
                                       CFO.BASESTRIB,
                                       CFO.OBSVALORIPI,
                                       CFO.OBSBASESUBSTRI,
                                       CFO.OBSVALSUBSTRI,
                                       NF.DTCANCEL NF_DTCANCEL,
                                       ISNULL(CNF.SITUACAONFE,' ') NF_SITUACAONFE,
                                       NF.FAT NF_FAT,
                                       NF.FLAGEMIT NF_FLAGEMIT,
                                       NF.FILIAL,
                                       NF.NORDVEN,
                                       NF.NUMNFECF,
                                       NF.NUMECF,
                                       F.OID OIDFILIAL,
                                       7 OIDTPO,
                                       0 DESTACAIMPOSTOSNFCF,
                                       CAST(' ' AS CHAR(4)) CFOPNFCF,
                                       (CASE WHEN ISNULL(CNF.CHAVEDEACESSONFE,' ') <> ' '
                                             THEN 'CHAVE: ' + CNF.CHAVEDEACESSONFE
                                             ELSE ' '
                                        END) CHAVEDEACESSONFE ,
                                        CAST(0 AS NUMERIC(15,2)) BASEEXCEDENTE,
                                       P.RAZAOSOCIAL,
                                       P.IDENTIFICADOR CNPJ,
                                       CL.ALIQIPI1,
                                       CL.ALIQIPI2,
                                       CL.ALIQIPI3,
                                       CL.ALIQIPI4,
                                       CL.ALIQIPI5,
                                       CL.ALIQOUTRASICM1,
                                       CL.ALIQOUTRASICM2,
                                       CL.ALIQOUTRASICM3,
                                       CL.ALIQOUTRASICM4,
                                       CL.ALIQOUTRASICM5,
                                       CL.BASEICMSSOBREIPI,
                                       CL.BASEIPI1,
                                       CL.BASEIPI2,
                                       CL.BASEIPI3,
                                       CL.BASEIPI4,
                                       CL.BASEIPI5,
                                       CL.BASEOUTRASICM1,
                                       CL.BASEOUTRASICM2,
                                       CL.BASEOUTRASICM3,
                                       CL.BASEOUTRASICM4,
                                       CL.BASEOUTRASICM5,
                                       CL.ISENTOICMBASEREDUZIDA,
                                       CL.ISENTOICMNAOTRIBUTADA,
                                       CL.ISENTOICMOUTRAS,
                                       CL.ISENTOICMSSOBREIPI,
                                       CL.OUTRASICMDIFERIDO,
                                       CL.OUTRASICMSUBSTRIB,
                                       CL.OUTRASICMSUSPENSO,
                                       CL.VALORICMSSOBREIPI,
                                       CL.VALORIPI1,
                                       CL.VALORIPI2,
                                       CL.VALORIPI3,
                                       CL.VALORIPI4,
                                       CL.VALORIPI5,
                                       NF.MODELONF,
                                       NF.TPO NF_TPO,
                                       NF.NUMORD NF_NUMORD,
                                       f.CGC, ad.SVALOR as INSCRICAO
                                FROM NFSAIDACAD NF
                                    INNER JOIN CFOSAIDCAD CFO ON NF.NUMORD = CFO.NUMORD AND NF.CFO = CFO.CFO
                                    INNER JOIN COMPLEMENTONFSAIDA CNF ON NF.NUMORD = CNF.NUMORD
                                    LEFT JOIN DADOSNOTANFE DNFE ON NF.NUMORD = DNFE.NUMORD AND NF.MODELONF = '55'
                                    LEFT JOIN CFOSAIDCOMPLEMENTO CL ON (NF.NUMORD = CL.NUMORD)
                                    INNER JOIN FILIALCAD F ON NF.FILIAL = F.FILIAL
                                    LEFT JOIN PESSOA_R P ON P.OID=NF.CODCLIE
                                    left join ADITIVO AD on RITEM = F.OID and RDEFINICAO = 3009
                                WHERE NF.MODELONF IN ('55','65')
                                AND NF.LIF = 1
                                AND NF.CFO = '0000'
                                AND NF.TIPONF = '24'
                                AND CNF.SITUACAONFE = 'T'
                                AND (CNF.OBSERVACAO = 'INUTILIZACAONFEAVULSA' OR CNF.OBSERVACAO = 'INUTILIZARNFCEAVULSA')
                                AND NF.FILIAL = '{EscaparSql(this.CodigoFilial.Valor)}'
                                {periodo}
                                {(!string.IsNullOrEmpty(this.Cfop.Valor) ? $@" AND NF.NUMORD IN (SELECT NUMORD
                                                                                            FROM CFOSAIDCAD
                                                                                            WHERE NUMORD = NF.NUMORD
                                                                                            AND CFO = '{EscaparSql(this.Cfop.Valor)}') " : " ")}
                                {(!string.IsNullOrEmpty(this.SerieDaNotaFiscal.Valor) ? $" AND NF.SERIE = '{EscaparSql(this.SerieDaNotaFiscal.Valor)}' " : " ")}
                                ORDER BY NF.DTEMIS, NF.NUMNOTA ";

            // The rows are added in the query's own date and number order, after all base rows.
            List<Dictionary<string, string>> tabelaNotasEletronicas = ExecutarSQL.Dict(sql, dbContext);

            foreach (var item in tabelaNotasEletronicas)
            {
                resultado.Add(item);
            }

            return resultado;
        }

        /// <summary>
        /// Builds the main query. It returns one row per CFOSAIDCAD line of each note, joined with
        /// observation, complement, filial, TPO, customer and registration data. Because of this
        /// per-CFO shape, _Carregar has to de-duplicate accounting values and mark repeated notes.
        /// </summary>
        private string ConsultaBase()
        {
            string datacondicional = string.Empty;

            // The period text comes from each filter's ToSqlWhere on N.DTEMIS, prefixed with AND,
            // so either end can be set alone.
            if (DataInicial.FiltroPreenchido())
            {
                datacondicional = $" and {this.DataInicial.ToSqlWhere("N.DTEMIS")} ";
            }

            if (DataFinal.FiltroPreenchido())
            {
                datacondicional = datacondicional + $" AND {this.DataFinal.ToSqlWhere("N.DTEMIS")} ";
            }

            // The status filter keeps updated notes that are not cancelled, non-updated inutilized
            // notes ('T'), and cancelled notes in situation 'D'. Non-updated cancelled notes are
            // added only when the zeroed-cancelled flag is "S". The OBS_OBSERVNFCF column pads the
            // number to nine digits and formats the date with SQL Server style 103. For example,
            // NUMNOTA '123' gives 'NF-E NO 000000123, DE ' followed by the dd/mm/yyyy date. The
            // CFOP filter is a subquery, so every CFO row of a note containing that CFOP is kept.
            string sql = $@"SELECT N.VALCONTAB NF_VALCONTAB, 
                                        N.NUMNOTA NF_NUMNOTA,
                                        N.ESPDOC NF_ESPDOC,
                                        N.SERIE NF_SERIE,
                                        N.DTEMIS NF_DTEMIS,
                                        N.CODCLIE NF_CODCLIE,
                                        N.FILTRANSF NF_FILTRANSF,
                                        N.ESTADO NF_ESTADO,
                                        N.ICMSIPI NF_ICMSIPI,
                                        'ICMS' TIPOIMPOSTO,
                                        CASE WHEN C.VALSUBSTRI > 0
                                             THEN O.OBSERVACAO
                                             WHEN O.OBSERVACAO LIKE '%SUBSTITUICAO%'
                                             THEN ''
                                             ELSE O.OBSERVACAO
                                        END OBS_OBSERVACAO,
                                        CASE WHEN O.OBSERVACAO LIKE 'TRIBUTACAO FEITA PELO CUPOM FISCAL%'
                                             THEN 'NF-E NO ' + REPLICATE('0', 9 - LEN(LTRIM(RTRIM(N.NUMNOTA)))) + LTRIM(RTRIM(N.NUMNOTA)) + ', DE ' + CONVERT(CHAR(10), N.DTEMIS, 103)
                                             ELSE ''
                                        END OBS_OBSERVNFCF,
                                        CASE WHEN C.VALSUBSTRI > 0
                                             THEN O.TIPO
                                             WHEN O.OBSERVACAO LIKE '%SUBSTITUICAO%'
                                             THEN ''
                                             ELSE O.TIPO
                                        END OBS_TIPO,
                                        C.CFO,
                                        C.CODNATOP,
                                        C.BASEICM,
                                        C.BASEICM2,
                                        C.BASEICM3,
                                        C.BASEICM4,
                                        C.BASEICM5,
                                        C.ALQICM,
                                        C.ALQICM2,
                                        C.ALQICM3,
                                        C.ALQICM4,
                                        C.ALQICM5,
                                        C.VALICM,
                                        C.VALICM2,
                                        C.VALICM3,
                                        C.VALICM4,
                                        C.VALICM5,
                                        C.OUTRICM,
                                        C.VALSEMICM,
                                        C.BASEIPI,
                                        C.ALIQIPI,
                                        C.VALIPI,
                                        C.OUTRIPI,
                                        C.VALSEMIPI,
                                        C.VALSUBSTRI,
                                        C.VALTRIBDIF,
                                        C.PERCSUBST,
                                        C.BASESTRIB,
                                        C.OBSVALORIPI,
                                        C.OBSBASESUBSTRI,
                                        C.OBSVALSUBSTRI,
                                        N.DTCANCEL NF_DTCANCEL,
                                        ISNULL(CP.SITUACAONFE,'') NF_SITUACAONFE,
                                        N.FAT NF_FAT,
                                        N.FLAGEMIT NF_FLAGEMIT,
                                        N.FILIAL,
                                        N.NORDVEN,
                                        N.NUMNFECF,
                                        N.NUMECF,
                                        F.OID OIDFILIAL,
                                        T.OID OIDTPO,
                                        0 DESTACAIMPOSTOSNFCF,
                                        CAST('' AS CHAR(4)) CFOPNFCF,
                                        (CASE WHEN ISNULL(CP.CHAVEDEACESSONFE,' ') <> ' '
                                              THEN 'CHAVE: ' + CP.CHAVEDEACESSONFE
                                              ELSE ' '
                                         END) CHAVEDEACESSONFE,
                                         CAST(0 AS NUMERIC(15,2)) BASEEXCEDENTE,
                                        P.RAZAOSOCIAL,
                                        P.IDENTIFICADOR CNPJ,
                                        CL.ALIQIPI1,
                                        CL.ALIQIPI2,
                                        CL.ALIQIPI3,
                                        CL.ALIQIPI4,
                                        CL.ALIQIPI5,
                                        CL.ALIQOUTRASICM1,
                                        CL.ALIQOUTRASICM2,
                                        CL.ALIQOUTRASICM3,
                                        CL.ALIQOUTRASICM4,
                                        CL.ALIQOUTRASICM5,
                                        CL.BASEICMSSOBREIPI,
                                        CL.BASEIPI1,
                                        CL.BASEIPI2,
                                        CL.BASEIPI3,
                                        CL.BASEIPI4,
                                        CL.BASEIPI5,
                                        CL.BASEOUTRASICM1,
                                        CL.BASEOUTRASICM2,
                                        CL.BASEOUTRASICM3,
                                        CL.BASEOUTRASICM4,
                                        CL.BASEOUTRASICM5,
                                        CL.ISENTOICMBASEREDUZIDA,
                                        CL.ISENTOICMNAOTRIBUTADA,
                                        CL.ISENTOICMOUTRAS,
                                        CL.ISENTOICMSSOBREIPI,
                                        CL.OUTRASICMDIFERIDO,
                                        CL.OUTRASICMSUBSTRIB,
                                        CL.OUTRASICMSUSPENSO,
                                        CL.VALORICMSSOBREIPI,
                                        CL.VALORIPI1,
                                        CL.VALORIPI2,
                                        CL.VALORIPI3,
                                        CL.VALORIPI4,
                                        CL.VALORIPI5,
                                        N.MODELONF,
                                        N.TPO NF_TPO,
                                        N.NUMORD NF_NUMORD,
                                        ' ' MARCAOBS, ' ' OBSNF, f.CGC, ad.SVALOR as INSCRICAO
                                 FROM NFSAIDACAD N
                                 LEFT JOIN OBSERVALIF O ON (N.NUMORD = O.NUMORD {(this.Modelo.Valor == 6 ? " AND (O.CFO = ' ' OR O.CFO IS NULL)) " : ") ")}
                                 JOIN CFOSAIDCAD C ON (N.NUMORD = C.NUMORD)
                                 LEFT JOIN CFOSAIDCOMPLEMENTO CL ON (N.NUMORD = CL.NUMORD)
                                 LEFT JOIN COMPLEMENTONFSAIDA CP ON (CP.NUMORD = N.NUMORD)
                                 JOIN FILIALCAD F ON (N.FILIAL = F.FILIAL)
                                 JOIN TPO_R T ON (N.TPO = T.HIERARQUIANUMERO)
                                 LEFT JOIN PESSOA_R P ON P.OID=N.CODCLIE
                                 left join ADITIVO AD on RITEM = F.OID and RDEFINICAO = 3009
                                 WHERE N.FILIAL = '{EscaparSql(this.CodigoFilial.Valor)}'
                                 AND N.LIF = 1
                                 AND ((N.ATUALIZ = 1 AND N.DTCANCEL IS NULL) OR (N.ATUALIZ = 0 AND N.DTCANCEL IS NULL AND CP.SITUACAONFE = 'T')
                                                                             OR (N.DTCANCEL IS NOT NULL AND CP.SITUACAONFE = 'D')
                                {(this.ImprimirNotaFiscalCanceladaComValorZerado.Valor == "S" ? "OR (N.ATUALIZ = 0 AND N.DTCANCEL IS NOT NULL) " : " ")} )
                                {(!string.IsNullOrEmpty(this.SerieDaNotaFiscal.Valor) ? $" AND N.SERIE = '{EscaparSql(this.SerieDaNotaFiscal.Valor)}' " : " ")}
                                {(!string.IsNullOrEmpty(this.Cfop.Valor) ? $@" AND N.NUMORD IN (SELECT NUMORD
                                                                                           FROM CFOSAIDCAD
                                                                                           WHERE NUMORD = N.NUMORD
                                                                                           AND CFO = '{EscaparSql(this.Cfop.Valor)}') " : " ")}
                                {datacondicional}
                                ORDER BY N.DTEMIS, N.NUMNOTA ";

            return sql;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// D'A becomes D''A. Null passes through as null, which interpolates as nothing.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Reads the TPO_REDUCAOZ parameter for a filial OID and returns its value, or null when no
        /// result is returned.
        /// </summary>
        private static string ParametroOrcamentoReducaoZ(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = "TPO_REDUCAOZ",
                OidItem = oidFilial
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            return output?.Valor;
        }

        /// <summary>
        /// Looks the filial up in FILIALCAD by code. It needs a matching row, since the result is
        /// indexed without a null check. The Reducao Z path uses FILIAL_R instead.
        /// </summary>
        private int BuscarOidFilial(EnterpriseDBContext dbContext, string codigoFilial)
        {
            string filSql = "select OID from FILIALCAD where filial = '" + EscaparSql(codigoFilial) + "'";
            var resultadoSql = ExecutarSQL.Dict(filSql, dbContext).FirstOrDefault();

            return Convert.ToInt32(resultadoSql["OID"]);
        }

        /// <summary>
        /// Reads the current inventory-book parameter for the filial OID. When there is no result
        /// or no value, it returns an empty string, so the header never receives null.
        /// </summary>
        private static string ParametroLivroAtualRegistroInventario(EnterpriseDBContext dbContext, int oidFilial)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.LIVRO_ATUAL_REGISTRO_INVENTARIO,
                OidItem = oidFilial
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            return output?.Valor ?? string.Empty;
        }
    }
}
