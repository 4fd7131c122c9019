/*
 * Builds the rows of a stock-movement report for one filial over a date range. After validation
 * and filter setup, _InicializaParametros turns the filters into printable labels. _Carregar runs
 * one opening-balance query, either a sum of notes dated before the start date or a stored
 * snapshot, then an entry-note query and an exit-note query that share the clause built by
 * MontarWhere. ProcessarRelatorio merges each product's entries and exits by date into
 * running-balance lines, optionally split per lot, and then writes the product's totals onto every
 * one of its lines. Small per-row queries fetch current stock, user and seller names, operation
 * names and lots.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using static Enterprise.Utils.Parametros;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Enterprise.Datasets.Estoque.MovimentacaoDeEstoque
{
    /// <summary>
    /// The report code pairs with the FiltrosRelatorioR0025 type that the constructor takes and
    /// that the validation and filter methods cast Filtros back to.
    /// </summary>
    [Relatorio("R0025")]
    public class MovimentacaoDeEstoqueDataSet : Dataset<MovimentacaoDeEstoqueDataSet>
    {
        /// <summary>
        /// Sort choice for the final rows. Its Description texts are also what ends up in
        /// ParamOrdenarPorCodigoOuDescricao, and _Carregar compares that label against the literal
        /// "Código", so changing a Description also changes the sort.
        /// </summary>
        public enum TipoOrdenacaoMovimentacaoEstoque
        {
            [Description("Código")]
            Codigo = 1,
            [Description("Descrição")]
            Descricao = 2
        }

        /// <summary>
        /// The filters object goes to the base class and comes back later through Filtros, which
        /// _ExecutarValidacoes and _InicializaFiltros cast to FiltrosRelatorioR0025.
        /// </summary>
        public MovimentacaoDeEstoqueDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0025 filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "13";
        }

        #region Parâmetros
        /// <summary>
        /// The [Parametro] strings are labels only, filled by _InicializaParametros from the filter
        /// objects below. Flags read "Sim" or "Não", and lists hold either "Não" or the resolved
        /// names. None of them feeds a query except ParamOrdenarPorCodigoOuDescricao, which
        /// _Carregar uses to pick the sort.
        /// </summary>
        [Parametro]
        public string ParamCodigoFilial { get; set; }
        [Parametro]
        public string ParametroPeriodoData { get; set; }
        [Parametro]
        public string ParamListaCodigoProduto { get; set; }
        [Parametro]
        public string ParamListaCodigoFornecedor { get; set; }
        [Parametro]
        public string ParamTpo { get; set; }
        [Parametro]
        public string ParamClasseInicial { get; set; }
        [Parametro]
        public string ParamClasseFinal { get; set; }
        [Parametro]
        public string ParamProdutoSemMovimento { get; set; }
        [Parametro]
        public string ParamNotasDeRetorno { get; set; }
        [Parametro]
        public string ParamEstoqueAtualMenosReserva { get; set; }
        [Parametro]
        public string ParamUtilizaSaldoDaRentabilidade { get; set; }
        [Parametro]
        public string ParamDisponibilidades { get; set; }
        [Parametro]
        public string ParamAgruparProdutoPorNotaFiscal { get; set; }
        [Parametro]
        public string ParamImprimirMovimentacaoDeLotes { get; set; }
        [Parametro]
        public string ParamOrdenarPorCodigoOuDescricao { get; set; }
        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }
        [Parametro]
        public string ParamListaSelecionadaCodigoProduto { get; set; }
        [Parametro]
        public string ParamListaSelecionadaCodigoFornecedor { get; set; }
        [Parametro]
        public string ParamListaSelecionadaTpo { get; set; }
        [Parametro]
        public string ParamListaSelecionadaDisponibilidades { get; set; }
        #endregion

        #region Filtros 
        /// <summary>
        /// Typed wrappers built in _InicializaFiltros from the raw input. MontarWhere and
        /// FiltrosProdutoRentabilidade turn them into SQL conditions, and ProcessarRelatorio and
        /// the query builders read the "S"/"N" flags through their Valor.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIn<string[]> ListaCodigoProduto { get; set; }
        public FiltroIn<int[]> ListaCodigoFornecedor { get; set; }
        public FiltroIn<string[]> Tpo { get; set; }
        public FiltroMaiorOuIgual<string> ClasseInicial { get; set; }
        public FiltroMenorOuIgual<string> ClasseFinal { get; set; }
        public FiltroIgual<string> ProdutoSemMovimento { get; set; }
        public FiltroIgual<string> NotasDeRetorno { get; set; }
        public FiltroIgual<string> EstoqueAtualMenosReserva { get; set; }
        public FiltroIgual<string> UtilizaSaldoDaRentabilidade { get; set; }
        public FiltroIn<int[]> Disponibilidades { get; set; }
        public FiltroIgual<string> AgruparProdutoPorNotaFiscal { get; set; }
        public FiltroIgual<string> ImprimirMovimentacaoDeLotes { get; set; }
        /// <summary>
        /// A plain enum copied straight from the input, not a filter wrapper, so it never adds a
        /// SQL condition.
        /// </summary>
        public TipoOrdenacaoMovimentacaoEstoque OrdenarPorCodigoOuDescricao { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        #endregion

        /// <summary>
        /// Rejects input before anything else runs. Three rules must hold: the filters object
        /// exists, a filial is given, and at least one of the two dates is present. On failure the
        /// pipeline's message is placed into the E000A error text through the %mensagem key. On
        /// success erroSistema stays null and the method returns true.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            // A cast is used because Filtros is held by the base class and reaches this method
            // untyped.
            var filtros = (FiltrosRelatorioR0025)Filtros;

            var validacao = new PipelineValidacoes<FiltrosRelatorioR0025>(filtros)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => p.CodigoFilial != null, "Informe a filial.")
                .Adicionar(p => p.DataInicial != null || p.DataFinal != null, "Informe pelo menos uma data.")
                .Executar();

            if (validacao.DadosValidos == false)
            {
                erroSistema =
                    new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() {
                        {
                            "%mensagem", validacao.Mensagem
                        }
                        })
                    };
            }

            return validacao.DadosValidos;
        }

        /// <summary>
        /// Wraps each raw input value in the filter type whose comparison it needs. Filial and the
        /// flags use equality. Start date and initial class use greater-or-equal, while end date
        /// and final class use less-or-equal. The lists become IN filters and also receive
        /// dbContext. Every later method reads these properties, so this must run before
        /// _InicializaParametros and _Carregar.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosRelatorioR0025)Filtros;

            CodigoFilial = new FiltroIgual<string>(filtros.CodigoFilial);
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
            ListaCodigoProduto = new FiltroIn<string[]>(filtros.ListaCodigoProduto, dbContext);
            ListaCodigoFornecedor = new FiltroIn<int[]>(filtros.ListaCodigoFornecedor, dbContext);
            Tpo = new FiltroIn<string[]>(filtros.Tpo, dbContext);
            ClasseInicial = new FiltroMaiorOuIgual<string>(filtros.ClasseInicial);
            ClasseFinal = new FiltroMenorOuIgual<string>(filtros.ClasseFinal);
            ProdutoSemMovimento = new FiltroIgual<string>(filtros.ProdutoSemMovimento);
            NotasDeRetorno = new FiltroIgual<string>(filtros.NotasDeRetorno);
            EstoqueAtualMenosReserva = new FiltroIgual<string>(filtros.EstoqueAtualMenosReserva);
            UtilizaSaldoDaRentabilidade = new FiltroIgual<string>(filtros.UtilizaSaldoDaRentabilidade);
            Disponibilidades = new FiltroIn<int[]>(filtros.Disponibilidades, dbContext);
            AgruparProdutoPorNotaFiscal = new FiltroIgual<string>(filtros.AgruparProdutoPorNotaFiscal);
            ImprimirMovimentacaoDeLotes = new FiltroIgual<string>(filtros.ImprimirMovimentacaoDeLotes);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
            // The sort option is copied as is, with no wrapper; it is the only input here not
            // turned into a filter object.
            OrdenarPorCodigoOuDescricao = filtros.OrdenarPorCodigoOuDescricao;
        }

        /// <summary>
        /// Produces the label strings for the report header. Filial and the class bounds show their
        /// value or "Não". List filters show "Sim"/"Não". Yes/no flags show "Sim" only when filled
        /// and equal to "S", so a missing or "N" value both print "Não".
        /// </summary>
        protected override void _InicializaParametros()
        {
            // An empty filial shows "Não", although validation already demands a filial.
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";

            // Period label: each missing end prints "__/__/____". For example, only a start date
            // gives "dd/MM/yyyy até __/__/____".
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParametroPeriodoData = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial))
            {
                ParametroPeriodoData = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinal))
            {
                ParametroPeriodoData = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParametroPeriodoData = "__/__/____ até __/__/____";
            }

            ParamListaCodigoProduto = ListaCodigoProduto.FiltroPreenchido() ? "Sim" : "Não";
            ParamListaCodigoFornecedor = ListaCodigoFornecedor.FiltroPreenchido() ? "Sim" : "Não";
            ParamTpo = Tpo.FiltroPreenchido() ? "Sim" : "Não";
            ParamClasseInicial = ClasseInicial.FiltroPreenchido() ? ClasseInicial.Valor : "Não";
            ParamClasseFinal = ClasseFinal.FiltroPreenchido() ? ClasseFinal.Valor : "Não";
            ParamProdutoSemMovimento = ProdutoSemMovimento.FiltroPreenchido() && ProdutoSemMovimento.Valor == "S" ? "Sim" : "Não";
            ParamNotasDeRetorno = NotasDeRetorno.FiltroPreenchido() && NotasDeRetorno.Valor == "S" ? "Sim" : "Não";
            ParamEstoqueAtualMenosReserva = EstoqueAtualMenosReserva.FiltroPreenchido() && EstoqueAtualMenosReserva.Valor == "S" ? "Sim" : "Não";
            ParamDisponibilidades = Disponibilidades.FiltroPreenchido() ? "Sim" : "Não";
            ParamAgruparProdutoPorNotaFiscal = AgruparProdutoPorNotaFiscal.FiltroPreenchido() && AgruparProdutoPorNotaFiscal.Valor == "S" ? "Sim" : "Não";
            ParamImprimirMovimentacaoDeLotes = ImprimirMovimentacaoDeLotes.FiltroPreenchido() && ImprimirMovimentacaoDeLotes.Valor == "S" ? "Sim" : "Não";
            // Takes the enum's Description text, "Código" or "Descrição". _Carregar later compares
            // this label against "Código" to choose the sort.
            ParamOrdenarPorCodigoOuDescricao = EnumHelper.GetEnumDescription(OrdenarPorCodigoOuDescricao);

            ParamUtilizaSaldoDaRentabilidade = UtilizaSaldoDaRentabilidade.FiltroPreenchido() && UtilizaSaldoDaRentabilidade.Valor == "S" ? "Sim" : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // These four lines read ParamTpo, ParamListaCodigoFornecedor, ParamDisponibilidades
            // and ParamListaCodigoProduto, which are set above, so they must stay after them. When
            // a label is "Não" the name lookup in the database is skipped entirely.
            ParamListaSelecionadaTpo = ParamTpo == "Não" ? "Não" : MontarListaFiltro.NomesTpOsPorHierarquiaNumero<string[]>(dbContext, Tpo);
            ParamListaSelecionadaCodigoFornecedor = ParamListaCodigoFornecedor == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores<int[]>(dbContext, ListaCodigoFornecedor);
            ParamListaSelecionadaDisponibilidades = ParamDisponibilidades == "Não" ? "Não" : MontarListaFiltro.NomesDisponibilidadesProduto<int[]>(dbContext, Disponibilidades);
            ParamListaSelecionadaCodigoProduto = ParamListaCodigoProduto == "Não" ? "Não" : ObterCodigoOuReferenciaProdutos(dbContext);
        }

        /// <summary>
        /// Runs the whole load in order. It picks and runs the opening-balance query, then loads
        /// every entry and exit row in the period. It adds products that moved but have no opening
        /// row, with a balance of zero. ProcessarRelatorio then turns everything into lines, which
        /// are sorted and stored in Dados. The method always returns success; query failures are
        /// not caught here.
        /// </summary>
        public override ResultadoOperacao<MovimentacaoDeEstoqueDataSet> _Carregar()
        {
            // Read for the filial in ParametrosImutaveis. If the parameter is missing or
            // unparsable, ParametroDtultren returns DateTime.MinValue, which lies before any start
            // date.
            var dtUltRen = ParametroDtultren(dbContext, ParametrosImutaveis.OidFilial);

            // The note-summing query runs only when a start date exists, DTULTREN is earlier than
            // it, and the rentabilidade flag is not "S". For example, with DTULTREN two months
            // before the start and the flag "N", the balance is summed from notes. With no start
            // date, or with the flag "S", the RENTABIEST snapshot query is used.
            string sqlSaldoInicial = (
                DataInicial.Valor is DateTime dataInicial && dtUltRen < dataInicial && UtilizaSaldoDaRentabilidade.Valor != "S")
                ? CalcularSaldoInicial()
                : CalcularSaldoInicialRentabilidade();

            // Each opening-balance row becomes one product with its balance. The displayed
            // description is DESCRICAOLONGA when ImprimirDescricaoLonga is "S", otherwise DESCR.
            var saldoInicialDict = ExecutarSQL.DictAsObject(sqlSaldoInicial, dbContext);
            var produtos = saldoInicialDict.Select(row => new
            {
                Filial = GetStringValue(row, "FILIAL"),
                CodigoProduto = GetStringValue(row, "CODPRO"),
                DescricaoProduto = ImprimirDescricaoLonga.Valor == "S" ? GetStringValue(row, "DESCRICAOLONGA") : GetStringValue(row, "DESCR"),
                Modelo = GetStringValue(row, "MODELO"),
                CodigoInterno = GetStringValue(row, "CODINTERNO"),
                CodigoProdutoFabricante = GetStringValue(row, "CODPROFABRICANTE"),
                ClasseProduto = GetStringValue(row, "CLASPROD"),
                SaldoInicial = GetDecimalValue(row, "SALDOINIC")
            }).ToList();

            //buscar entradas e saídas
            var entradas = ExecutarSQL.DictAsObject(ConsultarEntradas(), dbContext).ToList();
            // Both lists come ordered by DATA from their SQL. ProcessarRelatorio filters and
            // re-sorts them per product, so the SQL order is not relied on for correctness.
            var saidas = ExecutarSQL.DictAsObject(ConsultarSaidas(), dbContext).ToList();

            // Despite its name, this holds one distinct key per product that appears in the
            // period's entries or exits, grouped on filial, code, description, class, model,
            // internal code and manufacturer code.
            var produtosSemMovimento = entradas.Union(saidas).GroupBy(m => new
            {
                Filial = GetStringValue(m, "FILIAL"),
                CodigoProduto = GetStringValue(m, "CODPRO"),
                DescricaoProduto = GetStringValue(m, "DESCR"),
                ClasseProduto = GetStringValue(m, "CLASPROD"),
                Modelo = GetStringValue(m, "MODELO"),
                CodigoInterno = GetStringValue(m, "CODINTERNO"),
                CodigoProdutoFabricante = GetStringValue(m, "CODPROFABRICANTE"),
            })
           .Select(g => g.Key)
           .ToList();


            // Chaves dos produtos que já possuem saldo inicial
            var produtosComSaldoChaves = produtos.Select(p => p.CodigoProduto + p.Filial).ToHashSet();

            // Products that have an opening balance, carried into the common ProdutoRelatorio
            // shape. CodigoInterno becomes Referencia.
            var produtoRelatorios = produtos.Select(p => new ProdutoRelatorio
            {
                Filial = p.Filial,
                CodigoProduto = p.CodigoProduto,
                DescricaoProduto = p.DescricaoProduto,
                Modelo = p.Modelo,
                Referencia = p.CodigoInterno,
                CodigoFabricante = p.CodigoProdutoFabricante,
                Classe = p.ClasseProduto,
                SaldoInicial = p.SaldoInicial
            }).ToList();

            // Products that moved in the period but are absent from the opening query get a zero
            // opening balance. They are matched by the code-plus-filial key built above, so a
            // product is never added twice.
            var produtosSemEntradaSaida = produtosSemMovimento
                .Where(m => !produtosComSaldoChaves.Contains(m.CodigoProduto + m.Filial))
                .Select(m => new ProdutoRelatorio
                {
                    Filial = m.Filial,
                    CodigoProduto = m.CodigoProduto,
                    DescricaoProduto = m.DescricaoProduto,
                    Modelo = m.Modelo,
                    Referencia = m.CodigoInterno,
                    CodigoFabricante = m.CodigoProdutoFabricante,
                    Classe = m.ClasseProduto,
                    SaldoInicial = 0.00m
                });

            //juntar produtos com saldo inicial e sem saldo inicial
            produtoRelatorios.AddRange(produtosSemEntradaSaida);

            // Every product, with or without an opening balance, goes through the same merge
            // against the full entry and exit lists.
            var movimentosAgrupados =ProcessarRelatorio(produtoRelatorios, entradas, saidas);

            // The label set in _InicializaParametros picks the first key, code or description.
            // Data breaks ties, and lines with a null Data, the no-movement placeholders, sort
            // last through DateTime.MaxValue. OrderBy is stable, so lines that tie on both keys
            // keep ProcessarRelatorio's filial-then-code-then-merge order.
            movimentosAgrupados = ParamOrdenarPorCodigoOuDescricao == "Código"
                ? movimentosAgrupados.OrderBy(x => x.CodigoProduto).ThenBy(x => x.Data ?? DateTime.MaxValue).ToList()
                : movimentosAgrupados.OrderBy(x => x.DescricaoProduto).ThenBy(x => x.Data ?? DateTime.MaxValue).ToList();

            // The sorted lines become the dataset's result rows.
            Dados = movimentosAgrupados;

            return ResultadoOperacao<MovimentacaoDeEstoqueDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Per-product header data for the merge. SaldoInicial starts the running balance in
        /// ProcessarRelatorio and is copied onto every line of that product.
        /// </summary>
        public class ProdutoRelatorio
        {
            public string Filial { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public string Modelo { get; set; }
            public string Referencia { get; set; }
            public string CodigoFabricante { get; set; }
            public string Classe { get; set; }
            public decimal SaldoInicial { get; set; }
        }

        /// <summary>
        /// For each product, in filial-then-code order, it selects that product's entries and exits
        /// and merges them by date. A running balance starts at SaldoInicial, and each line is
        /// emitted either per lot or as a single line. After the loop, the product's entry total,
        /// exit total and final balance are written onto all its lines. The cost grows with
        /// products times movements, because each product scans both full lists.
        /// </summary>
        private List<LinhaMovimentacaoEstoque> ProcessarRelatorio(
            List<ProdutoRelatorio> produtos,
            List<Dictionary<string, object>> entradas,
            List<Dictionary<string, object>> saidas)
        {

            var movimentosAgrupados = new List<LinhaMovimentacaoEstoque>();

            // This fixed order decides where each product's block sits before the final sort in
            // _Carregar.
            foreach (var produto in produtos.OrderBy(p => p.Filial).ThenBy(p => p.CodigoProduto))
            {
                // Rows are matched on trimmed FILIAL and CODPRO strings through GetStringValue,
                // the same way ProdutoRelatorio got its values, so both sides compare alike.
                var entradasDoProduto = entradas
                    .Where(e => GetStringValue(e, "FILIAL") == produto.Filial &&
                               GetStringValue(e, "CODPRO") == produto.CodigoProduto)
                    .OrderBy(e => GetDateTimeValue(e, "DATA"))
                    .ToList();

                var saidasDoProduto = saidas
                    .Where(s => GetStringValue(s, "FILIAL") == produto.Filial &&
                               GetStringValue(s, "CODPRO") == produto.CodigoProduto)
                    .OrderBy(s => GetDateTimeValue(s, "DATA"))
                    .ToList();

                // With ProdutoSemMovimento "N", a product with no rows at all is dropped. With "S"
                // it reaches the placeholder line further down. With any other value it goes
                // through the loop and ends with no lines.
                if (!entradasDoProduto.Any() && !saidasDoProduto.Any() && ProdutoSemMovimento.Valor == "N")
                {
                    continue;
                }

                // Buscar estoque atual do produto na tabela ItemFilEst
                var estoqueAtual = ObterEstoqueAtual(produto.Filial, produto.CodigoProduto);
                var saldoAcumulado = produto.SaldoInicial;
                var totalEntradas = 0m;
                var totalSaidas = 0m;
                var movimentosDoProduto = new List<LinhaMovimentacaoEstoque>();

                int indexEntrada = 0;
                int indexSaida = 0;

                // A two-pointer merge of two lists already sorted by date. Each pass consumes
                // exactly one row, from whichever list has the earlier date. An exhausted list
                // reports DateTime.MaxValue, so the other list drains.
                while (indexEntrada < entradasDoProduto.Count || indexSaida < saidasDoProduto.Count)
                {
                    Dictionary<string, object> movimentacaoAtual = null;
                    bool isEntrada = false;

                    var dataEntrada = indexEntrada < entradasDoProduto.Count ?
                        GetDateTimeValue(entradasDoProduto[indexEntrada], "DATA") : DateTime.MaxValue;
                    var dataSaida = indexSaida < saidasDoProduto.Count ?
                        GetDateTimeValue(saidasDoProduto[indexSaida], "DATA") : DateTime.MaxValue;

                    // On equal dates the entry goes first. For example, opening 2, an entry of 10
                    // and an exit of 4 on the same day give balances of 12 and then 8.
                    if (dataEntrada <= dataSaida)
                    {
                        movimentacaoAtual = entradasDoProduto[indexEntrada];
                        isEntrada = true;
                        indexEntrada++;
                    }
                    else
                    {
                        movimentacaoAtual = saidasDoProduto[indexSaida];
                        isEntrada = false;
                        indexSaida++;
                    }

                    // Ignorar notas de retorno se necessário
                    var filTransf = GetStringValue(movimentacaoAtual, "FILTRANSF");
                    // When NotasDeRetorno is "N", a row whose FILTRANSF starts with a character
                    // coded 65 ('A') or higher is skipped. The indexes have already advanced, so
                    // the loop still ends, and the skipped row changes neither the balance nor the
                    // totals.
                    if (NotasDeRetorno.Valor == "N" && !string.IsNullOrEmpty(filTransf))
                    {
                        if (Convert.ToInt32(filTransf[0]) >= 65)
                        {
                            continue;
                        }
                    }

                    // QUANT already carries the unit conversion done in the SQL, so balances are
                    // in the product's base unit.
                    var quantidade = GetDecimalValue(movimentacaoAtual, "QUANT");

                    if (isEntrada)
                    {
                        // The balance after this movement. Single lines show this value, and the
                        // lot branch works back from it.
                        saldoAcumulado += quantidade;
                        totalEntradas += quantidade;
                    }
                    else
                    {
                        saldoAcumulado -= quantidade;
                        totalSaidas += quantidade;
                    }

                    // Usuario is resolved per row. For an entry it is the user logged for the
                    // note's NUMORD. For an exit it is the seller's name, except for the fixed
                    // ESPDOC/MODELONF pair below, which takes a literal instead of a lookup.
                    var vendedor = "";
                    if (isEntrada)
                    {
                        string numOrd = GetStringValue(movimentacaoAtual, "NUMORD");
                        vendedor = ObterNomeUsuarioEntrada(numOrd);
                    }
                    else
                    {
                        string codVendedor = GetStringValue(movimentacaoAtual, "CODVEND");
                        string espDoc = GetStringValue(movimentacaoAtual, "ESPDOC");
                        string modeloNF = GetStringValue(movimentacaoAtual, "MODELONF");

                        if (espDoc == "CF" && modeloNF == "2C")
                        {
                            vendedor = "RENRETRA";
                        }
                        else
                        {
                            vendedor = ObterNomeVendedor(codVendedor);
                        }
                    }

                    // Collects the per-movement values shared by lot lines and single lines.
                    // Vendedor keeps the raw CODVEND code while Usuario holds the resolved name.
                    // NotaAutorizada is true only when ATUALIZ is 1. The object reaches
                    // AdicionarLinhaMovimento as dynamic, so a renamed member here fails only at
                    // run time, when that line is built.
                    var dadosBase = new
                    {
                        produto.Filial,
                        produto.CodigoProduto,
                        produto.DescricaoProduto,
                        produto.SaldoInicial,
                        EstoqueAtual = estoqueAtual,
                        produto.Classe,
                        produto.Modelo,
                        produto.Referencia,
                        produto.CodigoFabricante,
                        NumeroNota = GetStringValue(movimentacaoAtual, "NUMNOTA"),
                        Serie = GetStringValue(movimentacaoAtual, "SERIE"),
                        NumeroPedido = GetStringValue(movimentacaoAtual, "NUMPED"),
                        Data = GetDateTimeValue(movimentacaoAtual, "DATA"),
                        TipoOperacao = ObterDescricaoTipoOperacao(GetStringValue(movimentacaoAtual, "TPO")),
                        Vendedor = GetStringValue(movimentacaoAtual, "CODVEND"),
                        Unidade = GetStringValue(movimentacaoAtual, "UNIDADE"),
                        Usuario = vendedor,
                        NomeClienteFornecedor = GetStringValue(movimentacaoAtual, "NOME"),
                        NotaAutorizada = GetIntValue(movimentacaoAtual, "ATUALIZ") == 1,
                        NumOrd = GetStringValue(movimentacaoAtual, "NUMORD"),
                        Preco = GetDecimalValue(movimentacaoAtual, "PRECO"),
                        Item = GetStringValue(movimentacaoAtual, "ITEM")
                    };

                    // Lots are looked up only when lot printing is on. If none are found, the
                    // movement falls back to one line without a lot, just as when lot printing is
                    // off.
                    if (ImprimirMovimentacaoDeLotes.Valor == "S")
                    {
                        var lotes = ObterLotesMovimento(produto.Filial, produto.CodigoProduto, dadosBase.NumOrd, dadosBase.Item, isEntrada ? "ENTRADA" : "SAIDA");

                        if (lotes.Any())
                        {
                            // Steps back to the balance before this movement, so each lot line can
                            // apply its own quantity. For example, balance 8 before an exit of 5
                            // split into lots of 3 and 2: saldoAcumulado is 3, saldoLote starts at
                            // 8, and the lines show 5 and then 3. The last line equals
                            // saldoAcumulado only when the lot quantities add up to the movement
                            // quantity.
                            decimal saldoLote = saldoAcumulado - (isEntrada ? quantidade : -quantidade);

                            foreach (var lote in lotes)
                            {
                                var linhaLote = new LinhaMovimentacaoEstoque
                                {
                                    Filial = dadosBase.Filial,
                                    CodigoProduto = dadosBase.CodigoProduto,
                                    DescricaoProduto = dadosBase.DescricaoProduto,
                                    SaldoInicial = dadosBase.SaldoInicial,
                                    EstoqueAtual = dadosBase.EstoqueAtual,
                                    Classe = dadosBase.Classe,
                                    Modelo = dadosBase.Modelo,
                                    Referencia = dadosBase.Referencia,
                                    CodigoFabricante = dadosBase.CodigoFabricante,
                                    NumeroNota = dadosBase.NumeroNota,
                                    Serie = dadosBase.Serie,
                                    NumeroPedido = dadosBase.NumeroPedido,
                                    Data = dadosBase.Data,
                                    TipoOperacao = dadosBase.TipoOperacao,
                                    Vendedor = dadosBase.Vendedor,
                                    Unidade = dadosBase.Unidade,
                                    Lote = lote.NomeLote,
                                    Entradas = isEntrada ? lote.Quantidade : 0,
                                    Saidas = !isEntrada ? lote.Quantidade : 0,
                                    Saldo = saldoLote + (isEntrada ? lote.Quantidade : -lote.Quantidade),
                                    Usuario = dadosBase.Usuario,
                                    NomeClienteFornecedor = dadosBase.NomeClienteFornecedor,
                                    NotaAutorizada = dadosBase.NotaAutorizada,
                                };
                                // Carries the balance into the next lot line of the same movement.
                                saldoLote = linhaLote.Saldo;
                                movimentosDoProduto.Add(linhaLote);
                            }
                        }
                        else
                        {
                            // The empty lote argument leaves Lote blank. Totals are filled in
                            // after the merge loop.
                            AdicionarLinhaMovimento(movimentosDoProduto, dadosBase, "", quantidade, isEntrada, saldoAcumulado);
                        }
                    }
                    else
                    {
                        AdicionarLinhaMovimento(movimentosDoProduto, dadosBase, "", quantidade, isEntrada, saldoAcumulado);
                    }
                }

                // Se não houve movimento, adicionar uma linha com saldo inicial se ProdutoSemMovimento == "S"
                if (!movimentosDoProduto.Any() && ProdutoSemMovimento.Valor == "S")
                {
                    movimentosDoProduto.Add(new LinhaMovimentacaoEstoque
                    {
                        Filial = produto.Filial,
                        CodigoProduto = produto.CodigoProduto,
                        DescricaoProduto = produto.DescricaoProduto,
                        SaldoInicial = produto.SaldoInicial,
                        EstoqueAtual = estoqueAtual,
                        Classe = produto.Classe,
                        Modelo = produto.Modelo,
                        Referencia = produto.Referencia,
                        CodigoFabricante = produto.CodigoFabricante,
                        NumeroNota = "",
                        Serie = "",
                        NumeroPedido = "",
                        Data = null,
                        TipoOperacao = "",
                        Vendedor = "",
                        Unidade = "",
                        Lote = "",
                        Entradas = 0,
                        Saidas = 0,
                        Saldo = produto.SaldoInicial,
                        Usuario = "",
                        TotalEntradas = 0,
                        TotalSaidas = 0,
                        SaldoFinal = produto.SaldoInicial
                    });
                }

                // Totals and the final balance are known only after the whole merge, so they are
                // written onto every line of the product here. This replaces the zeros set by
                // AdicionarLinhaMovimento, and for a placeholder it writes 0, 0 and SaldoInicial.
                foreach (var movimento in movimentosDoProduto)
                {
                    movimento.TotalEntradas = totalEntradas;
                    movimento.TotalSaidas = totalSaidas;
                    movimento.SaldoFinal = saldoAcumulado;
                }

                movimentosAgrupados.AddRange(movimentosDoProduto);
            }

            return movimentosAgrupados;
        }

        /// <summary>
        /// Builds one non-lot line from the dynamic dadosBase, so every member it reads must exist
        /// on the anonymous object built in ProcessarRelatorio. Entradas or Saidas gets the
        /// quantity according to isEntrada, and the other gets 0. The totals are left at 0 for
        /// ProcessarRelatorio to overwrite.
        /// </summary>
        private void AdicionarLinhaMovimento(List<LinhaMovimentacaoEstoque> lista, dynamic dadosBase,
            string lote, decimal quantidade, bool isEntrada, decimal saldo)
        {
            lista.Add(new LinhaMovimentacaoEstoque
            {
                Filial = dadosBase.Filial,
                CodigoProduto = dadosBase.CodigoProduto,
                DescricaoProduto = dadosBase.DescricaoProduto,
                SaldoInicial = dadosBase.SaldoInicial,
                EstoqueAtual = dadosBase.EstoqueAtual,
                Classe = dadosBase.Classe,
                Modelo = dadosBase.Modelo,
                Referencia = dadosBase.Referencia,
                CodigoFabricante = dadosBase.CodigoFabricante,
                NumeroNota = dadosBase.NumeroNota,
                Serie = dadosBase.Serie,
                NumeroPedido = dadosBase.NumeroPedido,
                Data = dadosBase.Data,
                TipoOperacao = dadosBase.TipoOperacao,
                Vendedor = dadosBase.Vendedor,
                Unidade = dadosBase.Unidade,
                Lote = lote,
                Entradas = isEntrada ? quantidade : 0,
                Saidas = !isEntrada ? quantidade : 0,
                Saldo = saldo,
                Usuario = dadosBase.Usuario,
                NomeClienteFornecedor = dadosBase.NomeClienteFornecedor,
                NotaAutorizada = dadosBase.NotaAutorizada,
                TotalEntradas = 0,
                TotalSaidas = 0,
                SaldoFinal = 0
            });
        }

        /// <summary>
        /// Builds the header text of the selected products. With no product filter it returns an
        /// empty string, though the caller already short-circuits that case with "Não". When the
        /// company key is "R" it lists internal codes through MontarListaFiltro; any other value,
        /// including the empty string returned when the parameter is missing, lists the product
        /// codes themselves.
        /// </summary>
        private string ObterCodigoOuReferenciaProdutos(EnterpriseDBContext dbContext)
        {
            if (!ListaCodigoProduto.FiltroPreenchido())
            {
                return string.Empty;
            }

            var codigoOuReferenciaProduto = string.Empty;
            var chaveDeMovimentacaoDoEstoque = ParametroChaveDeMovimentacaoDoEstoque(dbContext, ParametrosImutaveis.OidEmpresa);

            if (chaveDeMovimentacaoDoEstoque == "R")
            {
                codigoOuReferenciaProduto = MontarListaFiltro.CodigosInternosProdutos<string[]>(dbContext, ListaCodigoProduto);
            }
            else
            {
                // Sorting a shallow copy leaves the filter's own array, which MontarWhere also
                // reads, in its original order. The sort is textual, so codes "30", "100" and "2"
                // come out as "100, 2, 30".
                string[] codigos = (string[])ListaCodigoProduto.Valor.Clone();

                Array.Sort(codigos);

                codigoOuReferenciaProduto = string.Join(", ", codigos);
            }

            return codigoOuReferenciaProduto;
        }

        // Métodos auxiliares para buscar dados relacionados
        private decimal ObterEstoqueAtual(string filial, string codigoProduto)
        {
            string sql = EstoqueAtualMenosReserva.Valor == "S"
                ? "SELECT SUM(QUANT - QTDERESERV) AS SALDOATUAL FROM ITEMFILEST WHERE CODPRO = @CodPro AND FILIAL = @Filial GROUP BY CODPRO, FILIAL"
                : "SELECT SUM(QUANT) AS SALDOATUAL FROM ITEMFILEST WHERE CODPRO = @CodPro AND FILIAL = @Filial GROUP BY CODPRO, FILIAL";

            var parametros = new List<ParametroSQL>
    {
        ParametroSQL.Criar("@CodPro", codigoProduto),
        ParametroSQL.Criar("@Filial", filial)
    };

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext, parametros).FirstOrDefault();
            if (resultado == null)
                return 0;

            return GetDecimalValue(resultado, "SALDOATUAL");
        }

        /// <summary>
        /// Finds the entry note's user record in LogoPerCad by NUMORD and reads Usuario as an
        /// integer id, which ExecutarSQL.ObterNome turns into a name. When no row exists it returns
        /// an empty string. Only the first row is used if several match.
        /// </summary>
        private string ObterNomeUsuarioEntrada(string numOrd)
        {
            // Para nota de entrada, buscar usuário na LogoPerCad
            string sql = "SELECT Usuario FROM LogoPerCad WHERE NumOrd = @NumOrd";

            var parametros = new List<ParametroSQL>
    {
        ParametroSQL.Criar("@NumOrd", numOrd)
    };

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext, parametros).FirstOrDefault();
            if (resultado is object)
            {
                int oidVendedor = GetIntValue(resultado, "Usuario");
                return ExecutarSQL.ObterNome(oidVendedor, dbContext);
            }

            return "";

        }

        /// <summary>
        /// Looks up the seller's name by code in VendedoCad. A missing seller gives an empty
        /// string, and only the first match is used.
        /// </summary>
        private string ObterNomeVendedor(string codVend)
        {
            // Para nota de saída, buscar nome do vendedor na VendedoCad
            string sql = "SELECT Nome FROM VendedoCad WHERE CodVend = @CodVend";

            var parametros = new List<ParametroSQL>
    {
        ParametroSQL.Criar("@CodVend", codVend)
    };

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext, parametros).FirstOrDefault();
            if (resultado == null)
                return "";

            return GetStringValue(resultado, "Nome");
        }

        /// <summary>
        /// Passes column NOME, table TPO_R, key column HIERARQUIANUMERO and the row's TPO value to
        /// the shared single-column lookup. It runs once per movement line.
        /// </summary>
        private string ObterDescricaoTipoOperacao(string tpo)
        {
            return ExecutarSQL.ObterColuna<string>("NOME", "TPO_R", "HIERARQUIANUMERO", tpo, dbContext);
        }

        /// <summary>
        /// Lists the lots tied to one movement. SaidaLote rows matching the note's NUMORD, filial
        /// and product are joined to Lote to get the lot name. Each row becomes one LoteMovimento,
        /// and an empty list makes the caller print a plain line instead.
        /// </summary>
        private List<LoteMovimento> ObterLotesMovimento(string filial, string codigoProduto, string numOrd, string item, string tipoMovimento)
        {
            string sql = @"
            SELECT 
                SL.Filial, 
                SL.NumOrd, 
                SL.CodPro, 
                SL.Quant, 
                SL.LoteInterno, 
                LO.Lote AS NomeLote
            FROM SaidaLote SL
            INNER JOIN Lote LO ON 
                SL.Filial = LO.Filial 
                AND SL.LoteInterno = LO.LoteInterno 
                AND SL.CodPro = LO.CodPro
            WHERE 
                SL.NumOrd = @NumOrd
                AND SL.Filial = @Filial
                AND SL.CodPro = @CodPro";

            // Narrows to the note item only when rows are not grouped per note and an item exists.
            // In grouped mode the queries set ITEM to '', so all of the product's lots on that
            // note are returned.
            if (AgruparProdutoPorNotaFiscal.Valor != "S" && !string.IsNullOrEmpty(item))
            {
                sql += " AND SL.RItem = @Item";
            }

            // For exits, quantities are returned as absolute values so the caller can always treat
            // them as positive and subtract. This relies on the exact text "SL.Quant,", and if the
            // SELECT above is reworded the replacement silently does nothing.
            if (tipoMovimento == "SAIDA")
            {
                sql = sql.Replace("SL.Quant,", "ABS(SL.Quant) AS Quant,");
            }

            var parametros = new List<ParametroSQL>
    {
        ParametroSQL.Criar("@NumOrd", numOrd),
        ParametroSQL.Criar("@Filial", filial),
        ParametroSQL.Criar("@CodPro", codigoProduto)
    };

            // Uses the same condition as the RItem clause above, so the @Item parameter exists
            // exactly when the SQL refers to it.
            if (!string.IsNullOrEmpty(item) && AgruparProdutoPorNotaFiscal.Valor != "S")
            {
                parametros.Add(ParametroSQL.Criar("@Item", item));
            }

            var resultados = ExecutarSQL.DictAsObject(sql, dbContext, parametros);

            return resultados.Select(row => new LoteMovimento
            {
                LoteInterno = GetStringValue(row, "LoteInterno"),
                NomeLote = GetStringValue(row, "NomeLote"),
                Quantidade = GetDecimalValue(row, "Quant")
            }).ToList();
        }




        // Helpers para acessar valores dos dictionaries (Caso seja utilizado com lambda)
        private string GetStringValue(Dictionary<string, object> row, string key)
        {
            // These helpers treat a missing key and a null value alike. Text comes back trimmed or
            // "", numbers 0, and dates null. Any other value goes through Convert, which throws
            // when the value cannot be converted.
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString().Trim();
        }

        private decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToDecimal(row[key]);
        }

        private int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// The merge compares these nullable dates, so rows without DATA must not reach it.
        /// </summary>
        private DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }

        /// <summary>
        /// Reads the filial's DTULTREN parameter, which must be text in dd/MM/yyyy form. An empty
        /// value or any other form returns default(DateTime), which is DateTime.MinValue, so the
        /// date test in _Carregar passes for any start date.
        /// </summary>
        private static DateTime ParametroDtultren(EnterpriseDBContext dbContext, int oidItem)
        {
            var obterParametroInput = new ObterParametroInput()
            {
                NomeInterno = NucleoComercial.Filial.DTULTREN,
                OidItem = oidItem
            };

            var valorParametro = new ObterParametros().Executar(obterParametroInput, dbContext, true).Resultado.Valor;

            if (!string.IsNullOrEmpty(valorParametro))
            {
                if (DateTime.TryParseExact(valorParametro, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
                {
                    return dateTime;
                }
                else
                {
                    return default;
                }
            }

            return default;
        }

        /// <summary>
        /// Reads the company's stock-movement key parameter. A null result, null Resultado or null
        /// Valor all give an empty string, which ObterCodigoOuReferenciaProdutos treats as "list
        /// codes".
        /// </summary>
        private string ParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            var obterParametroInput = new ObterParametroInput()
            {
                NomeInterno = ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = oidEmpresa
            };

            var parametros = new ObterParametros().Executar(obterParametroInput, dbContext, true);

            if (parametros == null || parametros.Resultado == null || parametros.Resultado.Valor == null)
            {
                return string.Empty;
            }

            return parametros.Resultado.Valor;
        }

        /// <summary>
        /// Opening balance summed from notes dated strictly before DataInicial: entries by DTCHEG
        /// and exits by DTEMIS. Each side unions notes with ATUALIZ 1 and ATUALIZ 0 notes that pass
        /// the extra CNF and ATUAITEM checks. Exits are negated and everything is summed per
        /// product. MontarWhere gets no date column, so only the "&lt; start" bound applies. A
        /// product with no earlier notes has no row here, and _Carregar adds it with zero.
        /// </summary>
        public string CalcularSaldoInicial()
        {
            // The unit-conversion CASE picks, in order, the item's own factor when it is positive,
            // FACONV3 for UNID3, FACONV for UNID2, and 1 otherwise. For example, 3 units sold in
            // UNID2 with FACONV 12 and no item factor count as 36.
            string sql =
            $@"
           WITH ENTRADAS AS (
               -- Entradas com ATUALIZ = 1
               SELECT 
                   FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO,
                   COMP.CODPROFABRICANTE, PRD.CLASPROD, COMP.DESCRICAOLONGA, PRD.DESCR,
                   SUM(
                       IT.QUANT * CASE  
                           WHEN ISNULL(IT.FACONV, 0) > 0 THEN IT.FACONV  
                           WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                           WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                           ELSE 1  
                       END
                   ) AS SALDOINIC  
               FROM FILIALCAD FL
                   INNER JOIN NFENTRACAD NF ON NF.FILIAL = FL.FILIAL
                   INNER JOIN ITNFENTCAD IT ON IT.NUMORD = NF.NUMORD
                   INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO
                   INNER JOIN COMPLEMENTOPRODUTO COMP ON IT.CODPRO = COMP.CODPRO
                   {MontarWhere("", "entrada")}
                   AND NF.ATUALIZ = 1
                   AND NF.DTCANCEL IS NULL
                   AND NF.EST IN ('1','3')
                   AND NF.DTCHEG < {SqlHelper.FormatarValorSql(DataInicial.Valor)}
                   AND ASCII(NF.FILTRANSF) < 65
               GROUP BY 
                   FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD, COMP.DESCRICAOLONGA,
                   PRD.MODELO, PRD.CODINTERNO, COMP.CODPROFABRICANTE
                               
               UNION ALL
                               
               -- Entradas com ATUALIZ = 0 e INTEGRADO = 1
               SELECT 
                   FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO,
                   COMP.CODPROFABRICANTE, PRD.CLASPROD, COMP.DESCRICAOLONGA, PRD.DESCR,
                   SUM(
                       IT.QUANT * CASE  
                           WHEN ISNULL(IT.FACONV, 0) > 0 THEN IT.FACONV  
                           WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                           WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                           ELSE 1  
                       END
                   ) AS SALDOINIC
               FROM FILIALCAD FL
                   INNER JOIN NFENTRACAD NF ON NF.FILIAL = FL.FILIAL
                   INNER JOIN ITNFENTCAD IT ON IT.NUMORD = NF.NUMORD
                   INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO
                   INNER JOIN COMPLEMENTOPRODUTO COMP ON IT.CODPRO = COMP.CODPRO
                   INNER JOIN COMPLEMENTONFENTRA CNF ON NF.NUMORD = CNF.NUMORD
                   {MontarWhere("", "entrada")}
                   AND NF.EST IN ('1','3')
                   AND NF.ATUALIZ = 0
                   AND NF.INTEGRADO = 1
                   AND IT.ATUAITEM = 1
                   AND NF.DTCANCEL IS NULL
                   AND CNF.NUMEROPROTOCOLOINUTILIZACAO = 0
                   AND CNF.SITUACAONFE <> ' '
                   AND ASCII(NF.FILTRANSF) < 65
                   AND NF.DTCHEG < {SqlHelper.FormatarValorSql(DataInicial.Valor)}
               GROUP BY 
                   FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD, COMP.DESCRICAOLONGA,
                   PRD.MODELO, PRD.CODINTERNO, COMP.CODPROFABRICANTE
               ),
               SAIDAS AS (
               -- Saídas com ATUALIZ = 1
               SELECT 
                   FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO,
                   COMP.CODPROFABRICANTE, PRD.CLASPROD, COMP.DESCRICAOLONGA, PRD.DESCR,
                   SUM(
                       IT.QUANT * CASE
                           WHEN ISNULL(IT.FACONV, 0) > 0 THEN IT.FACONV
                           WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3
                           WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV
                           ELSE 1
                       END
                   ) AS SALDOINIC
               FROM FILIALCAD FL
                   INNER JOIN NFSAIDACAD NF ON NF.FILIAL = FL.FILIAL
                   INNER JOIN ITNFSAICAD IT ON IT.NUMORD = NF.NUMORD
                   INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO
                   INNER JOIN COMPLEMENTOPRODUTO COMP ON IT.CODPRO = COMP.CODPRO
                   {MontarWhere("", "saida")}
                   AND NF.ATUALIZ = 1
                   AND NF.DTCANCEL IS NULL
                   AND NF.EST IN ('1','3')
                   AND ASCII(NF.FILTRANSF) < 65
                   AND NF.DTEMIS < {SqlHelper.FormatarValorSql(DataInicial.Valor)}
               GROUP BY 
                   FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD, COMP.DESCRICAOLONGA,
                   PRD.MODELO, PRD.CODINTERNO, COMP.CODPROFABRICANTE
                               
               UNION ALL
                               
               -- Saídas com ATUALIZ = 0
               SELECT 
                   FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO,
                   COMP.CODPROFABRICANTE, PRD.CLASPROD, COMP.DESCRICAOLONGA, PRD.DESCR,
                   SUM(
                       IT.QUANT * CASE
                           WHEN ISNULL(IT.FACONV, 0) > 0 THEN IT.FACONV
                           WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3
                           WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV
                           ELSE 1
                       END
                   ) AS SALDOINIC
               FROM FILIALCAD FL
                   INNER JOIN NFSAIDACAD NF ON NF.FILIAL = FL.FILIAL
                   INNER JOIN ITNFSAICAD IT ON IT.NUMORD = NF.NUMORD
                   INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO
                   INNER JOIN COMPLEMENTOPRODUTO COMP ON IT.CODPRO = COMP.CODPRO
                   INNER JOIN COMPLEMENTONFSAIDA CNF ON NF.NUMORD = CNF.NUMORD
                   {MontarWhere("", "saida")}
                   AND (NF.EST > '0')
                   AND NF.ATUALIZ = 0
                   AND IT.ATUAITEM = 1
                   AND NF.DTCANCEL IS NULL
                   AND ASCII(NF.FILTRANSF) < 65
                   AND CNF.SITUACAONFE <> ' '
                   AND CNF.NUMEROPROTOCOLOINUTILIZACAO = 0
                   AND NF.DTEMIS < {SqlHelper.FormatarValorSql(DataInicial.Valor)}
               GROUP BY 
                   FL.FILIAL, PRD.CODPRO, PRD.DESCR, PRD.CLASPROD, COMP.DESCRICAOLONGA,
                   PRD.MODELO, PRD.CODINTERNO, COMP.CODPROFABRICANTE
               ),
               ENTRADAS_SAIDAS AS (
               -- União de entradas (positivo) e saídas (negativo)
               SELECT FILIAL, CODPRO, DESCR, ClasProd, MODELO, CODINTERNO, CODPROFABRICANTE, DESCRICAOLONGA, SALDOINIC 
               FROM ENTRADAS
               UNION ALL
               SELECT FILIAL, CODPRO, DESCR, ClasProd, MODELO, CODINTERNO, CODPROFABRICANTE, DESCRICAOLONGA, (SALDOINIC * -1) as SALDOINIC 
               FROM SAIDAS
               )
               -- Resultado final: soma agrupada
               SELECT FILIAL, CODPRO, DESCR, ClasProd, MODELO, CODINTERNO, CODPROFABRICANTE, DESCRICAOLONGA,
               SUM(SALDOINIC) AS SALDOINIC
               FROM ENTRADAS_SAIDAS
               GROUP BY FILIAL, CODPRO, DESCR, ClasProd, MODELO, CODINTERNO, CODPROFABRICANTE, DESCRICAOLONGA
               ORDER BY FILIAL, CODPRO";

            return sql;
        }

        /// <summary>
        /// Opening balance taken from the RENTABIEST snapshot. For each product in the filial it
        /// uses QUANTATU from the latest DATAPROC strictly before DataInicial. Only the product
        /// list and class bounds narrow it; supplier, TPO and other filters are not applied. A
        /// product with no earlier snapshot is absent and later gets zero.
        /// </summary>
        public string CalcularSaldoInicialRentabilidade() {
            string sql =
            $@"SELECT FL.FILIAL, FL.CODPRO, PRD.DESCR, PRD.CLASPROD, PRD.MODELO, PRD.CODINTERNO, COMP.CODPROFABRICANTE, FL.QUANTATU AS SALDOINIC, COMP.DESCRICAOLONGA
               FROM RENTABIEST FL, PRODUTOCAD PRD
               JOIN COMPLEMENTOPRODUTO COMP ON PRD.CODPRO = COMP.CODPRO
               WHERE FL.CODPRO = PRD.CODPRO
               AND FL.FILIAL = {SqlHelper.FormatarValorSql(CodigoFilial.Valor, false)}
               {FiltrosProdutoRentabilidade()}
               AND FL.DATAPROC = (
                   SELECT MAX(DATAPROC)
                   FROM RENTABIEST
                   WHERE FILIAL = FL.FILIAL
                   AND CODPRO = FL.CODPRO
                   AND DATAPROC <{SqlHelper.FormatarValorSql(DataInicial.Valor)}
               )
               ORDER BY FL.DATAPROC DESC";

            return sql;
        }

        /// <summary>
        /// Returns the product and class conditions, each preceded by a new line and " AND ", so
        /// the text can be appended after an existing WHERE. With no filters set it is an empty
        /// string.
        /// </summary>
        private string FiltrosProdutoRentabilidade()
        {
            var filtros = new List<string>();

            if (ListaCodigoProduto?.FiltroPreenchido() == true)
            {
                filtros.Add(ListaCodigoProduto.ToSqlWhere("PRD.CODPRO"));
            }
            if (ClasseInicial?.FiltroPreenchido() == true)
            {
                filtros.Add(ClasseInicial.ToSqlWhere("PRD.CLASPROD"));
            }
            if (ClasseFinal?.FiltroPreenchido() == true)
            {
                filtros.Add(ClasseFinal.ToSqlWhere("PRD.CLASPROD"));
            }

            return string.Concat(filtros.Select(f => $"{Environment.NewLine} AND " + f));
        }

        /// <summary>
        /// Entry rows in the period, dated by DTCHEG. Notes with ATUALIZ 1 are unioned with ATUALIZ
        /// 0 notes that are integrated, have ATUAITEM 1 and pass the CNF checks. When
        /// NotasDeRetorno is not "S", notes whose FILTRANSF code is 65 or above are excluded in SQL
        /// as well. This SELECT has no ESPDOC or MODELONF, so those read as "" for entries.
        /// </summary>
        public string ConsultarEntradas()
        {
            var filtroRetorno = NotasDeRetorno.Valor == "S" ? "" : "AND ASCII(NF.FILTRANSF) < 65";
            var sqlCompleto =
            $@"
           SELECT 
               FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO, 
               COMP.CODPROFABRICANTE, IT.UNIDADE, PRD.DESCR, COMP.DESCRICAOLONGA,
               NF.CODVEND, PRD.CLASPROD, NF.CODFOR AS CODCLIENTEFORNECEDOR, NF.TPO, 
               NF.NUMORD, NF.NUMNOTA, NF.SERIE, NF.ATUALIZ, 
               NF.NUMPED, NF.DTCHEG AS DATA, NF.FILTRANSF, 
               IT.QUANT * 
                   CASE  
                       WHEN ISNULL(IT.FaConv, 0) > 0 THEN IT.FaConv  
                       WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                       WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                       ELSE 1  
                   END AS QUANT, 
               IT.PRECO, 
               (SELECT CMP.RAZSOC FROM COMPLNFFAT CMP WHERE CMP.NUMORD = NF.NUMORD) AS RAZSOC, 
               (SELECT IT2.NOME FROM ITEM IT2 WHERE IT2.OID = NF.CODFOR) AS NOME, 
               IT.ITEM 
           FROM NFENTRACAD NF, ITNFENTCAD IT, PRODUTOCAD PRD, COMPLEMENTOPRODUTO COMP, FILIALCAD FL  
                {MontarWhere("NF.DTCHEG", "entrada")}
                AND IT.CODPRO = PRD.CODPRO 
                AND COMP.CODPRO = PRD.CODPRO 
                AND IT.NUMORD = NF.NUMORD 
                AND NF.FILIAL = FL.FILIAL 
                AND NF.ATUALIZ = 1 
                AND NF.DTCANCEL IS NULL 
                AND NF.EST IN ('1','3')  
                {filtroRetorno}
           UNION ALL 

           SELECT 
               FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO, 
               COMP.CODPROFABRICANTE, IT.UNIDADE, PRD.DESCR, COMP.DESCRICAOLONGA,
               NF.CODVEND, PRD.CLASPROD, NF.CODFOR AS CODCLIENTEFORNECEDOR, NF.TPO, 
               NF.NUMORD, NF.NUMNOTA, NF.SERIE, NF.ATUALIZ, 
               NF.NUMPED, NF.DTCHEG AS DATA, NF.FILTRANSF, 
               IT.QUANT * 
                   CASE  
                       WHEN ISNULL(IT.FaConv, 0) > 0 THEN IT.FaConv  
                       WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                       WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                       ELSE 1  
                   END AS QUANT, 
               IT.PRECO, 
               (SELECT CMP.RAZSOC FROM COMPLNFFAT CMP WHERE CMP.NUMORD = NF.NUMORD) AS RAZSOC, 
               (SELECT IT2.NOME FROM ITEM IT2 WHERE IT2.OID = NF.CODFOR) AS NOME, 
               IT.ITEM 
           FROM NFENTRACAD NF 
               INNER JOIN ITNFENTCAD IT ON NF.NUMORD = IT.NUMORD 
               INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO 
               INNER JOIN COMPLEMENTOPRODUTO COMP ON IT.CODPRO = COMP.CODPRO 
               INNER JOIN FILIALCAD FL ON NF.FILIAL = FL.FILIAL 
               INNER JOIN COMPLEMENTONFENTRA CNF ON NF.NUMORD = CNF.NUMORD 
               {MontarWhere("NF.DTCHEG", "entrada")}
               AND NF.EST IN('1','3') 
               AND NF.ATUALIZ = 0 
               AND NF.INTEGRADO = 1 
               AND IT.ATUAITEM = 1 
               AND NF.DTCANCEL IS NULL 
               AND CNF.NUMEROPROTOCOLOINUTILIZACAO = 0 
               AND CNF.SITUACAONFE <> ' ' 
               {filtroRetorno}";

            // Grouped mode sums QUANT per note and product over the other columns and sets ITEM to
            // ''. Rows of one note that differ in PRECO or UNIDADE still stay separate.
            if (AgruparProdutoPorNotaFiscal.Valor == "S")
            {
                return $@"
           WITH BaseEntradas AS ({sqlCompleto})
           SELECT FILIAL, CODPRO, UNIDADE, DESCR, DESCRICAOLONGA, CODVEND, CLASPROD, CODCLIENTEFORNECEDOR, TPO, NUMORD, 
               NUMNOTA, SERIE, ATUALIZ, NUMPED, DATA, FILTRANSF, SUM(QUANT) AS QUANT, 
               PRECO, RAZSOC, NOME, MODELO, CODINTERNO, CODPROFABRICANTE, '' AS ITEM
           FROM BaseEntradas 
           GROUP BY FILIAL, CODPRO, UNIDADE, DESCR, DESCRICAOLONGA, CODVEND, CLASPROD, CODCLIENTEFORNECEDOR, TPO, NUMORD, 
                   NUMNOTA, SERIE, ATUALIZ, NUMPED, DATA, FILTRANSF, PRECO, RAZSOC, NOME, 
                   MODELO, CODINTERNO, CODPROFABRICANTE
           ORDER BY DATA";
            }

            // ORDER BY is appended here, not inside the base SQL, because the grouped form wraps
            // that SQL in a CTE and sorts outside it.
            return sqlCompleto + " ORDER BY DATA";
        }

        /// <summary>
        /// Exit rows in the period, dated by DTEMIS, built like the entries but with CODCLIE as the
        /// counterpart and with ESPDOC and MODELONF included for the seller rule. The return-note
        /// condition appears only in the ATUALIZ 0 branch. For the ATUALIZ 1 branch, the check in
        /// ProcessarRelatorio drops such rows when NotasDeRetorno is "N".
        /// </summary>
        public string ConsultarSaidas()
        {
            var filtroRetorno = NotasDeRetorno.Valor == "S" ? "" : "AND ASCII(NF.FILTRANSF) < 65";
            var sqlCompleto =
            $@"
        SELECT 
            FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO, 
            COMP.CODPROFABRICANTE, IT.UNIDADE, PRD.DESCR, COMP.DESCRICAOLONGA,
            PRD.CLASPROD, NF.CODCLIE AS CODCLIENTEFORNECEDOR, NF.CODVEND, NF.TPO, 
            NF.NUMORD, NF.ESPDOC, NF.MODELONF, NF.NUMNOTA, NF.SERIE, NF.ATUALIZ, 
            NF.NUMPED, NF.DTEMIS AS DATA, NF.FILTRANSF,
            IT.QUANT * 
                CASE  
                    WHEN ISNULL(IT.FaConv, 0) > 0 THEN IT.FaConv  
                    WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                    WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                    ELSE 1  
                END AS QUANT, 
            IT.PRECO, 
            (SELECT CMP.RAZSOC FROM COMPLNFFAT CMP WHERE CMP.NUMORD = NF.NUMORD) AS RAZSOC, 
            (SELECT IT2.NOME FROM ITEM IT2 WHERE IT2.OID = NF.CODCLIE) AS NOME, 
            IT.ITEM 
        FROM NFSAIDACAD NF, ITNFSAICAD IT, PRODUTOCAD PRD, COMPLEMENTOPRODUTO COMP, FILIALCAD FL  
            {MontarWhere("NF.DTEMIS", "saida")}
            AND IT.CODPRO = PRD.CODPRO 
            AND IT.CODPRO = COMP.CODPRO 
            AND IT.NUMORD = NF.NUMORD 
            AND NF.FILIAL = FL.FILIAL 
            AND NF.ATUALIZ = 1 
            AND NF.DTCANCEL IS NULL 
            AND NF.EST IN ('1','3')

        UNION ALL 

        SELECT 
            FL.FILIAL, PRD.CODPRO, PRD.MODELO, PRD.CODINTERNO, 
            COMP.CODPROFABRICANTE, IT.UNIDADE, PRD.DESCR, COMP.DESCRICAOLONGA,
            PRD.CLASPROD, NF.CODCLIE AS CODCLIENTEFORNECEDOR, NF.CODVEND, NF.TPO, 
            NF.NUMORD, NF.ESPDOC, NF.MODELONF, NF.NUMNOTA, NF.SERIE, NF.ATUALIZ, 
            NF.NUMPED, NF.DTEMIS AS DATA, NF.FILTRANSF,
            IT.QUANT * 
                CASE  
                    WHEN ISNULL(IT.FaConv, 0) > 0 THEN IT.FaConv  
                    WHEN IT.UNIDADE = PRD.UNID3 THEN PRD.FACONV3  
                    WHEN IT.UNIDADE = PRD.UNID2 THEN PRD.FACONV  
                    ELSE 1  
                END AS QUANT, 
            IT.PRECO, 
            (SELECT CMP.RAZSOC FROM COMPLNFFAT CMP WHERE CMP.NUMORD = NF.NUMORD) AS RAZSOC, 
            (SELECT IT2.NOME FROM ITEM IT2 WHERE IT2.OID = NF.CODCLIE) AS NOME, 
            IT.ITEM 
        FROM NFSAIDACAD NF 
            INNER JOIN ITNFSAICAD IT ON NF.NUMORD = IT.NUMORD 
            INNER JOIN PRODUTOCAD PRD ON IT.CODPRO = PRD.CODPRO 
            INNER JOIN COMPLEMENTOPRODUTO COMP ON COMP.CODPRO = PRD.CODPRO 
            INNER JOIN FILIALCAD FL ON NF.FILIAL = FL.FILIAL 
            INNER JOIN COMPLEMENTONFSAIDA CNF ON NF.NUMORD = CNF.NUMORD
            {MontarWhere("NF.DTEMIS", "saida")}
            AND (NF.EST > '0')
            AND NF.ATUALIZ = 0 
            AND IT.ATUAITEM = 1 
            AND NF.DTCANCEL IS NULL 
            {filtroRetorno} 
            AND CNF.SITUACAONFE <> ' ' 
            AND CNF.NUMEROPROTOCOLOINUTILIZACAO = 0";

            // Same grouping as for entries, with ESPDOC and MODELONF kept in the key so the seller
            // rule in ProcessarRelatorio still sees them.
            if (AgruparProdutoPorNotaFiscal.Valor == "S")
            {
                return $@"
        WITH BaseSaidas AS ({sqlCompleto})
        SELECT FILIAL, CODPRO, UNIDADE, DESCR, DESCRICAOLONGA, CODVEND, CLASPROD, CODCLIENTEFORNECEDOR, TPO, NUMORD, 
            ESPDOC, MODELONF, NUMNOTA, SERIE, ATUALIZ, NUMPED, DATA, FILTRANSF, SUM(QUANT) AS QUANT, 
            PRECO, RAZSOC, NOME, MODELO, CODINTERNO, CODPROFABRICANTE, '' AS ITEM
        FROM BaseSaidas 
        GROUP BY FILIAL, CODPRO, UNIDADE, DESCR, DESCRICAOLONGA, CODVEND, CLASPROD, CODCLIENTEFORNECEDOR, TPO, NUMORD, 
                ESPDOC, MODELONF, NUMNOTA, SERIE, ATUALIZ, NUMPED, DATA, FILTRANSF, PRECO, RAZSOC, NOME, 
                MODELO, CODINTERNO, CODPROFABRICANTE
        ORDER BY DATA";
            }

            return sqlCompleto + " ORDER BY DATA";
        }

        /// <summary>
        /// Builds the shared WHERE clause from every filled filter. The supplier filter targets
        /// CODFOR for entries and CODCLIE for exits. Date bounds are added only when a date column
        /// is given, which the opening-balance query leaves out. Callers append "AND ..." directly
        /// after the result, so at least one filter, in practice the filial, must be filled for the
        /// SQL to be valid.
        /// </summary>
        private string MontarWhere(string campoData = "", string tipoNota = "entrada")
        {
            var filtros = new List<string>();

            // ✅ Filial (filtro obrigatório)
            if (CodigoFilial?.FiltroPreenchido() == true)
            {
                filtros.Add(CodigoFilial.ToSqlWhere("FL.FILIAL"));
            }

            // ✅ Filtro de código de produto 
            if (ListaCodigoProduto?.FiltroPreenchido() == true)
            {
                filtros.Add(ListaCodigoProduto.ToSqlWhere("PRD.CODPRO"));
            }

            // ✅ Filtro de fornecedor (depende do tipo de nota)
            if (ListaCodigoFornecedor?.FiltroPreenchido() == true)
            {
                string campoFornecedor = tipoNota == "entrada" ? "NF.CODFOR" : "NF.CODCLIE";
                filtros.Add(ListaCodigoFornecedor.ToSqlWhere(campoFornecedor));
            }

            // Filtro de tipo de operação
            if (Tpo?.FiltroPreenchido() == true)
            {
                filtros.Add(Tpo.ToSqlWhere("NF.TPO"));
            }

            // Filtros de classe
            if (ClasseInicial?.FiltroPreenchido() == true)
            {
                filtros.Add(ClasseInicial.ToSqlWhere("PRD.CLASPROD"));
            }
            if (ClasseFinal?.FiltroPreenchido() == true)
            {
                filtros.Add(ClasseFinal.ToSqlWhere("PRD.CLASPROD"));
            }

            // Filtros de data
            if (!string.IsNullOrEmpty(campoData))
            {
                if (DataInicial?.FiltroPreenchido() == true)
                {
                    filtros.Add(DataInicial.ToSqlWhere(campoData));
                }
                if (DataFinal?.FiltroPreenchido() == true)
                {
                    filtros.Add(DataFinal.ToSqlWhere(campoData));
                }
            }

            // With no filters this returns an empty string and no WHERE keyword at all.
            return filtros.Any() ? "WHERE " + string.Join($"{Environment.NewLine} AND ", filtros) : "";
        }

        /// <summary>
        /// One lot's share of a movement, as read by ObterLotesMovimento. For exits Quantidade is
        /// already positive through ABS.
        /// </summary>
        public class LoteMovimento
        {
            public string LoteInterno { get; set; }
            public string NomeLote { get; set; }
            public decimal Quantidade { get; set; }
        }

        /// <summary>
        /// One printed report line. Entradas, Saidas and Saldo describe this movement or lot.
        /// TotalEntradas, TotalSaidas and SaldoFinal repeat the product's totals on every line.
        /// EstoqueAtual is the product's current stock, independent of the period.
        /// </summary>
        public sealed class LinhaMovimentacaoEstoque
        {
            public string Filial { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public decimal SaldoInicial { get; set; }
            public decimal EstoqueAtual { get; set; }
            public string Classe { get; set; }
            public string Modelo { get; set; }
            public string Referencia { get; set; }
            public string CodigoFabricante { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public string NumeroPedido { get; set; }
            public DateTime? Data { get; set; }
            public string TipoOperacao { get; set; }
            /// <summary>
            /// Holds the raw CODVEND code, while Usuario holds the resolved user or seller name.
            /// </summary>
            public string Vendedor { get; set; }
            public string Unidade { get; set; }
            public string Lote { get; set; }
            public decimal Entradas { get; set; }
            public decimal Saidas { get; set; }
            /// <summary>
            /// Running balance after this line: after the whole movement for a single line, or
            /// after this lot for a lot line.
            /// </summary>
            public decimal Saldo { get; set; }
            public string Usuario { get; set; }
            public string NomeClienteFornecedor { get; set; }
            public decimal TotalEntradas { get; set; }
            public decimal TotalSaidas { get; set; }
            public decimal SaldoFinal { get; set; }
            /// <summary>
            /// True only when the note's ATUALIZ is 1.
            /// </summary>
            public bool NotaAutorizada { get; set; }
        }
    }
}
