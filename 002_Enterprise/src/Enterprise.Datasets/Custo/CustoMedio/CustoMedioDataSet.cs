/*
 * Builds a stock ledger valued at average cost. For each product it works out an opening balance,
 * replays the movements from before the period, and then emits one row per receipt or issue inside
 * the period, with the running quantity, value and unit cost. The hook overrides turn the filters
 * into filter objects and header strings. _Carregar then calls Processar, which loads entry notes,
 * exit notes, stock rows and monthly cost rows with SQL and parameter use cases, and walks them in
 * memory. ProcessarEntrada and ProcessarSaida share the running balance with Processar through ref
 * arguments, so the order of movements within a day decides every later figure. Dictionaries on
 * the instance cache the repeated lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using static Enterprise.Utils.Parametros;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;

namespace Enterprise.Datasets.Custo.CustoMedio
{
    /// <summary>
    /// Overrides the Dataset hooks for validation, filter setup, header parameters and loading. All
    /// ledger rows end up in Dados as ObjetoFinalCustoMedio instances.
    /// </summary>
    [Relatorio("R0007")]
    public class CustoMedioDataSet : Dataset<CustoMedioDataSet>
    {
        /// <summary>
        /// Decimal places used with Truncar and Math.Round for balances, unit costs and totals.
        /// Several calls pass a literal 2 instead, so changing this constant does not move every
        /// rounding.
        /// </summary>
        private const int CasasDecimais = 2;
        /// <summary>
        /// Processar passes this flag to both note queries. When true, the queries add the
        /// FILIAISRELACIONADAS CTE, report notes under the parent filial, drop transfers inside one
        /// parent, and restrict filiais through _depositos.
        /// </summary>
        private bool _usarFilialPaiDeposito;
        /// <summary>
        /// First day of DataInicial's month, set in _InicializaFiltros. Both note queries use it as
        /// their lower date bound, so movements from the start of that month are loaded even when
        /// DataInicial is later, and Processar replays them to roll the opening balance forward. It
        /// keeps default(DateTime) when DataInicial is null.
        /// </summary>
        private DateTime _dataInicioConsulta;
        /// <summary>
        /// Deposit filiais appended by ValidarFilialSelecionada. AdicionarFiltroFilial uses them as
        /// the filial list when parent grouping is on and the list is not empty. Nothing in this
        /// class removes entries.
        /// </summary>
        private readonly List<Deposito> _depositos = new();

        /// <summary>
        /// Parsed ULTIMO_MES_CUSTO_MEDIO per filial OID. Processar asks for it once per stock row,
        /// but the parameter is read only once per filial for each instance.
        /// </summary>
        private readonly Dictionary<int, int> _cacheUltimoMesCustoMedio = new();
        /// <summary>
        /// Filial name keyed by trimmed code, filled by ObterNomeFilial. An empty string is cached
        /// for codes that have no FILIALCAD row.
        /// </summary>
        private readonly Dictionary<string, string> _cacheNomeFilial = new();
        /// <summary>
        /// Arrival date of the entry note that shares an exit's NumOrd, filled by
        /// VerificarTransferenciaEmTransito. Null is cached too, so a NumOrd with no entry is
        /// queried only once.
        /// </summary>
        private readonly Dictionary<int, DateTime?> _cacheTransito = new();

        /// <summary>
        /// Hands the context, the filter input and the immutable parameters to the base class, and
        /// sets CodigoMenuAcesso to "6".
        /// </summary>
        public CustoMedioDataSet(
            EnterpriseDBContext dbContext,
            Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR0007 filtros,
            ParametrosImutaveis parametrosImutaveis
        ) : base(dbContext, filtros, parametrosImutaveis) { CodigoMenuAcesso = "6"; }
        /// <summary>
        /// Built from the filter input in _InicializaFiltros. The S/N switches compare against the
        /// literal "S". DataInicial must hold a value, because Processar and ObterCustoMedioPorMes
        /// read DataInicial.Valor.Value directly.
        /// </summary>
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIn<string[]> ListaProdutos { get; set; }
        public FiltroIgual<string> ComIcms { get; set; }
        public FiltroIgual<string> SomenteItensMovimentados { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        /// <summary>
        /// Header strings, all filled by _InicializaParametros with "Sim", "Não" or formatted text.
        /// </summary>
        [Parametro] public string ParamPeriodo { get; set; }
        [Parametro] public string ParamCodigoFilial { get; set; }
        [Parametro] public string ParamSelecionouProduto { get; set; }
        [Parametro] public string ParamListaProdutosSelecionados { get; set; }
        [Parametro] public string ParamSelecionouComIcms { get; set; }
        [Parametro] public string ParamSelecinouSomenteItensMovimentados { get; set; }
        [Parametro] public string ParamImprimirDescricaoLonga { get; set; }

        /// <summary>
        /// Accepts every filter combination: erroSistema stays null and the result is always true.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // Filtros is cast to the input type to read its fields. Only the product filter also
            // receives dbContext.
            var f = (Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs.FiltrosRelatorioR0007)Filtros;
            CodigoFilial = new FiltroIgual<string>(f.CodigoFilial);
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(f.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(f.DataFinal);
            ListaProdutos = new FiltroIn<string[]>(f.ListaProdutos, dbContext);
            ComIcms = new FiltroIgual<string>(f.ComIcms);
            SomenteItensMovimentados = new FiltroIgual<string>(f.SomenteItensMovimentados);
            ImprimirDescricaoLonga = new FiltroIgual<string>(f.ImprimirDescricaoLonga);

            // Example: a DataInicial on day 17 of a month gives _dataInicioConsulta on day 1 of
            // that same month, with the time of day dropped.
            if (f.DataInicial.HasValue)
            {
                _dataInicioConsulta = new DateTime(f.DataInicial.Value.Year, f.DataInicial.Value.Month, 1);
            }
        }

        protected override void _InicializaParametros()
        {
            // Shows the chosen filial code, or "Não" when the filter is empty. The three S/N
            // switches below show "Sim" only when the filter is filled with exactly "S".
            ParamCodigoFilial = CodigoFilial.FiltroPreenchido() ? CodigoFilial.Valor : "Não";
            ParamSelecionouProduto = FiltroDefinido(ListaProdutos) ? "Sim" : "Não";
            ParamSelecionouComIcms = ComIcms.FiltroPreenchido() && ComIcms.Valor == "S" ? "Sim" : "Não";
            ParamSelecinouSomenteItensMovimentados = SomenteItensMovimentados.FiltroPreenchido() && SomenteItensMovimentados.Valor == "S" ? "Sim" : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";

            // Each missing end of the period prints as __/__/____. For example, with only
            // DataInicial set the text is that date, then "até __/__/____".
            ParamPeriodo = FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal)
                ? $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}"
                : FiltroDefinido(DataInicial)
                    ? $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____"
                    : FiltroDefinido(DataFinal)
                        ? $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}"
                        : "__/__/____ até __/__/____";

            // Trims the selected product codes, drops null or blank ones and joins the rest with
            // ", ". Prints "Não" when the product filter is not defined.
            ParamListaProdutosSelecionados = !FiltroDefinido(ListaProdutos)
                ? "Não"
                : string.Join(", ", ListaProdutos.Valor?.Select(v => v?.Trim()).Where(v => !string.IsNullOrEmpty(v)));
        }
        
        /// <summary>
        /// Runs the whole calculation synchronously and stores the rows in Dados. Success is
        /// returned however many rows were produced, including none.
        /// </summary>
        public override ResultadoOperacao<CustoMedioDataSet> _Carregar()
        {
            Dados = Processar();
            return ResultadoOperacao<CustoMedioDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Produces every ledger row. Data is loaded once. Then, for the single filial entry and
        /// each product, the method takes an opening balance from ItFilCMEst or ItemFilEst, replays
        /// the days before the period, and emits an opening line plus one row per movement in the
        /// period. Finally it flips the sign of the issue columns on rows whose Tpo starts with "6"
        /// and sorts by product code.
        /// </summary>
        public List<ObjetoFinalCustoMedio> Processar()
        {
            var resultado = new List<ObjetoFinalCustoMedio>();

            // ComIcms is trimmed and uppercased here, so a lowercase "s" also counts. The flag
            // chooses between the gross and net monthly cost below and is passed on to
            // ProcessarEntrada and ProcessarSaida.
            var _usarICMS = ComIcms.Valor?.Trim().ToUpper() == "S";

            // Obter OIDs das filiais autorizadas pelo usuário
            var oidsFiliais = new ListarFiliaisAutorizadasPorUsuario()
                .Executar(ParametrosImutaveis.OidUsuario, dbContext)
                .RBang().Filiais.Select(f => f.Oid).ToArray();
            
            // Carregar todos os dados usando a mesma logica do SQL original
            var notasEntrada = ObterNotasEntrada(_usarFilialPaiDeposito, oidsFiliais);
            // Each loader runs one query over the whole date range, filial set and product list,
            // and Processar then filters in memory. ANOPROC, the online average-cost switch and
            // the anticipated-tax switch are also read once per call.
            var notasSaidas = ObterNotasSaidas(_usarFilialPaiDeposito, oidsFiliais);
            var estoque = ObterEstoque(oidsFiliais);
            var produtos = ObterProdutosAgrupados(estoque);
            var itFilCMEst = ObterCustoMedioPorMes(oidsFiliais);
            var anoProc = ObterParametroAnoProcessamento();
            var custoMedioOnline = ObterParametroCustoMedioOnline();
            var tributacaoAntecipada = ObterParametroTributacaoAntecipada();

            // Processar por filial
            var filiais = MontarListaFiliais();
            // MontarListaFiliais returns a single entry, so this loop body runs once. It either
            // restricts the data to the chosen code, or covers all authorised filiais with a blank
            // code and name.
            foreach (var filial in filiais)
            {
                // DataInicial.Valor must hold a value. A missing DataFinal becomes today, which
                // then acts as both the upper bound for printed movements and the transit cutoff.
                var periodoInicio = DataInicial.Valor.Value;
                var periodoFim = DataFinal.Valor ?? DateTime.Today;

                // In consolidated mode the full lists are used unchanged. Otherwise each note's
                // Filial is trimmed and null-guarded before it is compared with the
                // already-trimmed filial code.
                var entFilial = filial.Consolidado ? notasEntrada : notasEntrada.Where(n => (n.Filial ?? "").Trim() == filial.Codigo).ToList();
                var saiFilial = filial.Consolidado ? notasSaidas : notasSaidas.Where(n => (n.Filial ?? "").Trim() == filial.Codigo).ToList();
                var estFilial = filial.Consolidado ? estoque : estoque.Where(e => (e.Filial ?? "").Trim() == filial.Codigo).ToList();
                var itfcmFilial = filial.Consolidado ? itFilCMEst : itFilCMEst.Where(c => (c.Filial ?? "").Trim() == filial.Codigo).ToList();
                var codigoFilial = filial.Consolidado ? "" : filial.Codigo;
                var nomeFilial = filial.Consolidado ? "" : ObterNomeFilial(filial.Codigo);

                foreach (var produto in produtos)
                {
                    // =====================================================
                    // SALDO INICIAL via ItFilCMEst (custo gravado pelo sistema)
                    // =====================================================
                    decimal saldoQuantidade = 0;
                    decimal custoMedioCorrente = 0;  // custo médio da filial (= CUSTMEDIO em ItFilCMEst)
                    decimal saldoValorTotal = 0;     // valor total do saldo = quantidade * custo médio

                    // Walks every stock row of this product, which means one row per filial in
                    // consolidated mode. Quantities and values are summed, so the average computed
                    // afterwards is weighted by quantity. custoMedioCorrente is overwritten on
                    // each row and only matters when the summed quantity is zero.
                    foreach (var itemEstoque in estFilial.Where(e => e.CodPro == produto.CodPro))
                    {
                        var _ultimoMesCustoMedio = ObterUltimoMesCustoMedio(itemEstoque.OidFilial);
                        // Example: the period starts in month 3, ULTIMO_MES_CUSTO_MEDIO is 5 and
                        // periodoFim falls in the ANOPROC year, so the monthly row is used. A
                        // period starting in a year before ANOPROC also uses it. A missing month
                        // parameter reads as 0, so only the year clause can then pass.
                        bool _calcmov = (periodoInicio.Month <= _ultimoMesCustoMedio && periodoFim.Year == anoProc)
                                              || (periodoInicio.Year < anoProc);
                        if (_calcmov)
                        {
                            // Only the first matching monthly row for this filial and product
                            // counts. If there is none, this stock row adds nothing at all.
                            var itfcm = itfcmFilial.FirstOrDefault(c =>
                                c.Filial.Trim() == itemEstoque.Filial.Trim() && c.CodPro.Trim() == produto.CodPro.Trim());
                            if (itfcm != null)
                            {
                                saldoQuantidade += itfcm.SaldoCust;
                                // Without ICMS the monthly ICMS average is subtracted. For
                                // example, CustMedio 10.50 and IcmMedio 1.20 give 9.30 per unit.
                                custoMedioCorrente = _usarICMS
                                    ? itfcm.CustMedio
                                    : itfcm.CustMedio - itfcm.IcmMedio;
                                saldoValorTotal += itfcm.SaldoCust * custoMedioCorrente;
                            }
                        }
                        else
                        {
                            // Sem custo médio gravado para o período: usar estoque inicial do ItemFilEst
                            saldoQuantidade += itemEstoque.SaldoInic;
                            // ObterEstoque already nets ICMINIC out in SQL when ComIcms is not
                            // "S", and it returns IcmInic as 0, so this subtraction removes
                            // nothing further.
                            custoMedioCorrente = _usarICMS
                                    ? itemEstoque.CustoInic
                                    : itemEstoque.CustoInic - itemEstoque.IcmInic;
                            saldoValorTotal += itemEstoque.SaldoInic * custoMedioCorrente;
                        }
                    }

                    // Calcular valor total do saldo = quantidade * custoMedio
                    if (saldoQuantidade != 0)
                        custoMedioCorrente = saldoValorTotal / saldoQuantidade;
                    // Example: stock rows of 10 units at 5.00 and 30 units at 7.00 give 260 / 40 =
                    // 6.50 and a total of Truncar(40 × 6.50) = 260.00. With zero quantity, the
                    // last row's unit cost is kept and the total becomes 0.
                    saldoValorTotal = Truncar(saldoQuantidade * custoMedioCorrente, CasasDecimais);
                    
                    // Filtrar notas deste produto
                    var entProduto = entFilial.Where(n => n.CodPro?.Trim() == produto.CodPro?.Trim()).ToList();
                    // Both lists still hold notes dated before periodoInicio, because the queries
                    // start at _dataInicioConsulta. Those early notes feed the replay below. A
                    // product with no notes and a zero opening quantity is skipped when
                    // SomenteItensMovimentados is "S".
                    var saiProduto = saiFilial.Where(n => n.CodPro?.Trim() == produto.CodPro?.Trim()).ToList();

                    // Aplicar filtro "Somente itens movimentados"
                    if (SomenteItensMovimentados.Valor?.Trim().ToUpper() == "S"
                        && !entProduto.Any()
                        && !saiProduto.Any()
                        && saldoQuantidade == 0)
                        continue;

                    // =====================================================
                    // MOVIMENTOS (CONSOLIDACAO ONLINE E DIARIA)
                    // =====================================================

                    // --- Datas de todos os movimentos do produto ---
                    DateTime dataInicioCalculo = _dataInicioConsulta;
                    // Arrival dates of entries and emission dates of exits, with the time dropped.
                    // Union removes duplicate days and the list is sorted. Notes with a null date
                    // never fall on any day.
                    var datasMovimentos = entProduto.Where(n => n.DtCheg.HasValue).Select(n => n.DtCheg.Value.Date)
                                             .Union(saiProduto.Where(n => n.DtEmis.HasValue).Select(n => n.DtEmis.Value.Date))
                                             .OrderBy(d => d).ToList();

                    // Se tem movimento, a data de inicio eh a do primeiro movimento
                    if (datasMovimentos.Any() && _dataInicioConsulta < periodoInicio)
                    {
                        // This applies only when DataInicial is not the first of its month. The
                        // earliest movement can never precede _dataInicioConsulta, since both
                        // queries start there.
                        dataInicioCalculo = datasMovimentos.First();
                    }

                    // Recalcular custo medio acumulado a partir dos movimentos anteriores ao periodo
                    decimal custoMedioAcumulado = custoMedioCorrente;
                    // Example: DataInicial on day 15. The monthly row gives the previous month's
                    // closing balance, days 1 to 14 that have movements are replayed here without
                    // printing, and days from 15 up to periodoFim are printed below.
                    foreach (var dia in datasMovimentos.Where(d => d >= dataInicioCalculo && d < periodoInicio))
                    {
                        // Replayed days use the same ordering as printed days, so changing
                        // MontarMovimentosDoDia also changes opening balances.
                        var movsAnteriores = MontarMovimentosDoDia(entProduto, saiProduto, dia, custoMedioOnline);
                        foreach (var mov in movsAnteriores)
                        {
                            if (mov.IsEntrada)
                            {
                                var nf = mov.Entrada;
                                // Entries add value at CustoAtu, which SQL has already netted of
                                // ICMS when required. Quantity and average are truncated at every
                                // step. Example: 20 units worth 120.00 plus 10 units at 5.00 gives
                                // 30 units and 170.00, with an average of 5.66.
                                decimal qtd = CalcularQuantidadeConvertida(nf.Quant, nf.FaConv, nf.Unidade, produto);
                                decimal valorGanho = Truncar(qtd * nf.CustoAtu, 2);
                                saldoQuantidade = Truncar(saldoQuantidade + qtd, 2);
                                saldoValorTotal += valorGanho;
                                if (saldoQuantidade != 0)
                                    custoMedioCorrente = Truncar(saldoValorTotal / saldoQuantidade, 2);
                                // An entry resets the issue price immediately, so a later exit on
                                // the same day is valued at the new average.
                                custoMedioAcumulado = custoMedioCorrente;
                            }
                            else
                            {
                                // Saída: usa custo médio acumulado para valorização
                                var snf = mov.Saida;
                                // Exits are valued at custoMedioAcumulado, which exits themselves
                                // do not update, so several exits on one day share the same price.
                                decimal qtd = CalcularQuantidadeConvertida(snf.Quant, snf.FaConv, snf.Unidade, produto);
                                decimal valorDescontado = Truncar(custoMedioAcumulado * qtd, 2);
                                saldoQuantidade = Truncar(saldoQuantidade - qtd, 2);
                                saldoValorTotal -= valorDescontado;
                                if (saldoQuantidade != 0)
                                    custoMedioCorrente = Truncar(saldoValorTotal / saldoQuantidade, 2);
                            }
                        }
                        // At the end of each day the issue price catches up with the average that
                        // was recalculated after that day's exits.
                        custoMedioAcumulado = custoMedioCorrente;
                    }

                    // Processar apenas movimentos dentro do periodo selecionado
                    var datasMovimentosPeriodo = datasMovimentos.Where(d => d >= periodoInicio && d <= periodoFim).ToList();

                    // Stays true until the first printed day emits the opening line. If the period
                    // has no movements it is still true afterwards, and the check after the loop
                    // handles that case.
                    bool _primeiraLinhaSaldoInicial = true;
                    foreach (var dia in datasMovimentosPeriodo)
                    {
                        // Linha de Saldo Inicial no primeiro dia com movimento do período
                        if (_primeiraLinhaSaldoInicial)
                        {
                            // The opening total is recomputed as quantity × average, rounded away
                            // from zero, and carried forward. For example, 2.50 × 1.11 = 2.775
                            // becomes 2.78, where truncation would give 2.77.
                            saldoValorTotal = Math.Round(saldoQuantidade * custoMedioCorrente, CasasDecimais, MidpointRounding.AwayFromZero);
                            resultado.Add(CriarLinhaSaldoInicial(codigoFilial, nomeFilial, produto,
                                                                  dia, saldoQuantidade, custoMedioCorrente, saldoValorTotal));
                            _primeiraLinhaSaldoInicial = false;
                        }

                        // Both methods receive custoMedioAcumulado by ref, but in different
                        // argument positions: it is the last ref argument of ProcessarEntrada and
                        // the first ref argument of ProcessarSaida.
                        foreach (var mov in MontarMovimentosDoDia(entProduto, saiProduto, dia, custoMedioOnline))
                        {
                            if (mov.IsEntrada)
                            {
                                ProcessarEntrada(mov.Entrada, produto, resultado,
                                    codigoFilial, nomeFilial, _usarICMS, tributacaoAntecipada, saiProduto,
                                    ref saldoQuantidade, ref saldoValorTotal, ref custoMedioAcumulado);
                            }
                            else
                            {
                                ProcessarSaida(mov.Saida, produto, resultado,
                                    codigoFilial, nomeFilial, _usarICMS,
                                    periodoFim, ref custoMedioAcumulado, ref saldoQuantidade, ref saldoValorTotal);
                            }
                        }
                    }

                    // With no movement inside the period, one opening line is dated periodoInicio
                    // and carries the balance after the replay. Its total is saldoValorTotal as
                    // carried, not the rounded recomputation used on the first printed day.
                    if (_primeiraLinhaSaldoInicial)
                    {
                        resultado.Add(CriarLinhaSaldoInicial(codigoFilial, nomeFilial, produto,
                                                    periodoInicio, saldoQuantidade, custoMedioCorrente, saldoValorTotal));
                    }
                } // end foreach produto
            } // end foreach filial

            // Negar SAI em notas de devolução de venda
            foreach (var r in resultado.Where(r => (r.Tpo ?? "").StartsWith("6")))
            {
                // This covers every row whose Tpo starts with "6", whichever method built it.
                // SaiQuant and SaiValorTotal are negated so these rows print as negative issues,
                // while the Sf running columns are left untouched.
                r.SaiQuant *= -1;
                r.SaiValorTotal *= -1;
            }

            // LINQ OrderBy is stable, so rows of one product keep their date and movement order.
            // The product order from ObterProdutosAgrupados is replaced here by ordering on
            // product code.
            return resultado.OrderBy(r => r.CodigoProduto).ToList();
        }

        // ============================================================
        // PROCESSAMENTO ENTRADA
        // ============================================================
        private void ProcessarEntrada(
            NotaFiscalEntrada ent,
            Produto produto,
            List<ObjetoFinalCustoMedio> resultado,
            string codigoFilial,
            string nomeFilial,
            bool incluirIcms,
            bool incluirTribAntecipada,
            List<NotaFiscalSaida> saidasProduto,
            ref decimal saldoQuantidade,
            ref decimal saldoValorTotal,
            ref decimal custoMedioCorrente)
        {
            // Applies one entry note to the balance passed by ref and appends one row. Tpo
            // starting with "6" (after leading spaces) is the return case and "9" the transfer
            // case. Ordinary receipts fill the entry columns; returns fill the issue columns.
            bool eDevolucao = (ent.Tpo ?? "").TrimStart().StartsWith("6");
            bool eTransferencia = (ent.Tpo ?? "").TrimStart().StartsWith("9");

            // Transferência sem a saída correspondente fica sem custo de transferência
            decimal _custotran = ent.CustTran - ent.IcmTran;
            // A transfer entry keeps its transfer cost only if saidasProduto, the product list
            // Processar built for the current filial scope, holds an exit with the same NumOrd and
            // product. Otherwise _custotran becomes 0, which also zeroes its share of
            // ValorContabil and the Sf unit value.
            if (eTransferencia)
            {
                bool parSaidaExiste = saidasProduto.Any(s =>
                    s.NumOrd == ent.NumOrd &&
                    s.CodPro?.Trim() == ent.CodPro?.Trim());
                if (!parSaidaExiste)
                    _custotran = 0;
            }

            decimal precounit = 0;
            decimal icmsunit  = 0;

            // For returns with NumOrdDev 0 or 7, the unit cost and ICMS are taken from the note's
            // CustoAtu and IcmAtu. For every other note precounit stays 0.
            if (eDevolucao && (ent.NumOrdDev == 0 || ent.NumOrdDev == 7))
            {
                precounit = ent.CustoAtu;
                icmsunit  = ent.IcmAtu;
            }

            decimal quantidade = CalcularQuantidadeConvertida(ent.Quant, ent.FaConv, ent.Unidade, produto);

            decimal valorGanhoItem;  // valor para somar no saldoValorTotal (usa custo calculado de devolução quando aplicável)
            decimal custtran_proc;   // usado para exibição do valor unitário de entrada/saída

            // Example with 10 units, CustoAtu 5.00 and IcmAtu 0.60: the return branch adds 44.00
            // to the balance, while the other branch adds 50.00. Both display 4.40. A return whose
            // CustoAtu is 0 falls into the second branch.
            if (precounit > 0)
            {
                valorGanhoItem = quantidade * (precounit - icmsunit);
                custtran_proc  = precounit - icmsunit;
            }
            else
            {
                valorGanhoItem = quantidade * ent.CustoAtu;
                custtran_proc  = ent.CustoAtu - ent.IcmAtu;
            }

            // ValSubsTriItem + tributação antecipada (se habilitada)
            decimal custo = ent.ValSubsTriItem + (incluirTribAntecipada ? ent.ValTribAntecipada : 0);

            // ValorContabil: PrecoTotal/Quant (sem FaConv) + ValorIpi + tributação
            decimal valorContabilUnitario = Truncar((ent.PrecoTotal + ent.ValorIpi + custo) / (ent.Quant == 0 ? 1 : ent.Quant), 5);
            // Example: PrecoTotal 100, ValorIpi 10, custo 0 and Quant 3 give a unit value of
            // Truncar(36.666…, 5) = 36.66666. Times 3 that is 109.99998, which Truncar rounds to
            // four places first, giving 110.00. A zero Quant divides by 1. Transfers and returns
            // instead use _custotran × unconverted Quant + IPI + custo.
            valorContabilUnitario = Truncar(valorContabilUnitario * ent.Quant, 2);
            decimal valorContabil = (eTransferencia || eDevolucao)
                ? Truncar((_custotran * ent.Quant) + ent.ValorIpi + custo, 2)
                : Truncar(valorContabilUnitario, 2);

            // ICMS Destacado: Quantidade convertida * ICMSATU (apenas se CFOP não começa com 3)
            decimal icmsDestacado = (ent.Cfo ?? "").TrimStart().StartsWith("3")
                ? 0
                : Math.Round(quantidade * ent.IcmAtu, CasasDecimais, MidpointRounding.AwayFromZero);

            // Asterisco
            string asterisco = (ent.Atualiz == 0 && ent.AguardaConferencia == 1) ? "*" : "";

            // Nome do cliente/fornecedor
            string nomeCliFor = eTransferencia
                ? "Transf. da Filial " + (ent.FilTransf ?? "").Trim()
                : (ent.NomeCliFor ?? "").Trim();

            // The balance is updated before the row is built, so SfQuant shows the quantity after
            // this entry. When the quantity reaches zero the average is not recomputed and keeps
            // its previous value.
            saldoQuantidade += quantidade;
            saldoValorTotal += valorGanhoItem;

            // O custo médio acompanha o saldo acumulado do dia para refletir mistura de custos.
            if (saldoQuantidade != 0)
            {
                custoMedioCorrente = Truncar(saldoValorTotal / saldoQuantidade, CasasDecimais);
            }

            // In non-return rows, SfValorUnit and SfValorTotal are priced with _custotran rather
            // than the running average. Return rows fill the Sai columns from custtran_proc and
            // the Sf columns from ent.CustTran, and Processar later negates their Sai values.
            if (!eDevolucao)
            {
                resultado.Add(new ObjetoFinalCustoMedio
                {
                    CodigoFilial = codigoFilial,
                    NomeFilial = nomeFilial,
                    CodigoProduto = produto.CodPro,
                    DescricaoProduto = (ImprimirDescricaoLonga.Valor == "S" ? produto.DescricaoLonga : produto.Descr)?.Trim(),
                    CodigoInterno = produto.CodInterno,
                    Data = ent.DtCheg,
                    NumeroNota = ent.NumNota?.Trim(),
                    Asterisco = asterisco,
                    NomeCliFor = nomeCliFor,
                    Tpo = (ent.Tpo ?? "").Trim(),
                    Cfo = (ent.Cfo ?? "").Trim(),
                    ValorContabil = valorContabil,
                    AliquotaIpi = ent.ValorIpi,
                    Icms = icmsDestacado,
                    Custo = Math.Round(valorGanhoItem, CasasDecimais, MidpointRounding.AwayFromZero),
                    EntQuant = quantidade,
                    EntValorUnit = Truncar(custtran_proc, CasasDecimais),
                    SfQuant = saldoQuantidade,
                    SfValorUnit = Truncar(_custotran, CasasDecimais),
                    SfValorTotal = Math.Round(saldoQuantidade * _custotran, CasasDecimais, MidpointRounding.AwayFromZero),
                });
            }
            else
            {
                // Linha de devolução de venda
                resultado.Add(new ObjetoFinalCustoMedio
                {
                    CodigoFilial = codigoFilial,
                    NomeFilial = nomeFilial,
                    CodigoProduto = produto.CodPro,
                    DescricaoProduto = (ImprimirDescricaoLonga.Valor == "S" ? produto.DescricaoLonga : produto.Descr)?.Trim(),
                    CodigoInterno = produto.CodInterno,
                    Data = ent.DtCheg,
                    NumeroNota = ent.NumNota?.Trim(),
                    Asterisco = asterisco,
                    NomeCliFor = nomeCliFor,
                    Tpo = (ent.Tpo ?? "").Trim(),
                    Cfo = (ent.Cfo ?? "").Trim(),
                    SaiQuant = quantidade,
                    SaiValorUnit = Truncar(custtran_proc, 2),
                    SaiValorTotal = quantidade * custtran_proc,
                    SfQuant = saldoQuantidade,
                    SfValorUnit = Truncar(ent.CustTran, CasasDecimais),
                    SfValorTotal = Math.Round(saldoQuantidade * ent.CustTran, CasasDecimais, MidpointRounding.AwayFromZero),
                });
            }
        }

        // ============================================================
        // PROCESSAMENTO SAIDA
        // ============================================================
        private void ProcessarSaida(
            NotaFiscalSaida sai,
            Produto produto,
            List<ObjetoFinalCustoMedio> resultado,
            string codigoFilial,
            string nomeFilial,
            bool incluirIcms,
            DateTime periodoFim,
            ref decimal custoMedioCorrente,
            ref decimal saldoQuantidade,
            ref decimal saldoValorTotal)
        {
            // Applies one exit to the balance passed by ref and appends one row. Tpo starting with
            // "3" takes the purchase-return path, which fetches its cost from the originating
            // entry note. Tpo starting with "9" only changes the displayed name.
            bool eDevolucaoCompra = (sai.Tpo ?? "").TrimStart().StartsWith("3");
            bool eTransferencia = (sai.Tpo ?? "").TrimStart().StartsWith("9");

            decimal quantidade = CalcularQuantidadeConvertida(sai.Quant, sai.FaConv, sai.Unidade, produto);
            // Valued at the running average passed in: an average of 6.50 × 4 units gives 26.00.
            // Ordinary exits subtract this amount, whereas purchase returns subtract their own
            // valorcal instead.
            decimal valorDescontadoSaida = Truncar(custoMedioCorrente * quantidade, 2);

            string nomeCliFor;
            // Transfer names cite the destination filial, and gain "(Transito)" when the paired
            // entry arrives after periodoFim.
            if (eTransferencia)
            {
                bool emTransito = VerificarTransferenciaEmTransito(sai.NumOrd, periodoFim);
                nomeCliFor = emTransito
                    ? "Transf. p/Filial " + (sai.FilTransf ?? "").Trim() + " (Transito)"
                    : "Transf. para Filial " + (sai.FilTransf ?? "").Trim();
            }
            else
            {
                // Limite de 199 caracteres
                nomeCliFor = (sai.NomeCliFor ?? "").Trim();
                // Names longer than 199 characters keep only their first 199.
                if (nomeCliFor.Length > 199) nomeCliFor = nomeCliFor.Substring(0, 199);
            }

            if (!eDevolucaoCompra)
            {
                decimal custtran = sai.CustTran;
                // Displayed as SaiValorTotal: quantity × CustTran, truncated when incluirIcms is
                // true and rounded away from zero otherwise. For example, 3 × 1.115 = 3.345 gives
                // 3.34 or 3.35. The balance itself drops by valorDescontadoSaida, not by this
                // value.
                decimal icmsunit = incluirIcms
                    ? Truncar(quantidade * sai.CustTran, CasasDecimais)
                    : Math.Round(quantidade * sai.CustTran, CasasDecimais, MidpointRounding.AwayFromZero);

                // The average is then recomputed from the remaining value and quantity and
                // truncated. At zero quantity the previous average is kept, and any leftover value
                // remains in saldoValorTotal.
                saldoQuantidade -= quantidade;
                saldoValorTotal -= valorDescontadoSaida;

                // Atualizar custo medio corrente
                if (saldoQuantidade != 0)
                    custoMedioCorrente = Truncar(saldoValorTotal / saldoQuantidade, CasasDecimais);

                // ObterNotasSaidas selects ICMTRAN as 0, so this is CustTran exactly as the query
                // produced it.
                decimal cal = sai.CustTran - sai.IcmTran;

                resultado.Add(new ObjetoFinalCustoMedio
                {
                    CodigoFilial = codigoFilial,
                    NomeFilial = nomeFilial,
                    CodigoProduto = produto.CodPro,
                    DescricaoProduto = (ImprimirDescricaoLonga.Valor == "S" ? produto.DescricaoLonga : produto.Descr)?.Trim(),
                    CodigoInterno = produto.CodInterno,
                    Data = sai.DtEmis,
                    NumeroNota = sai.NumNota?.Trim(),
                    NomeCliFor = nomeCliFor,
                    Tpo = (sai.Tpo ?? "").Trim(),
                    Cfo = (sai.Cfo ?? "").Trim(),
                    SaiQuant = quantidade,
                    SaiValorUnit = Truncar(custtran, CasasDecimais),
                    SaiValorTotal = icmsunit,
                    SfQuant = saldoQuantidade,
                    SfValorUnit = Truncar(cal, CasasDecimais),
                    SfValorTotal = Math.Round(saldoQuantidade * cal, CasasDecimais, MidpointRounding.AwayFromZero),
                });
            }
            else
            {
                // Busca custo da devolutiva diretamente do banco
                var (custoatuDev, icmsatuDev) = ObterCustoDevolucaoCompra(sai);

                // Para devolução de compra sem ICMS: valor débito = custoatuDev - icmsatuDev
                decimal valor = incluirIcms
                    ? Truncar(custoatuDev, CasasDecimais)
                    : Truncar(custoatuDev - icmsatuDev, CasasDecimais);
                // ICMS is kept or removed according to incluirIcms, then the value is multiplied
                // by the quantity and truncated. Example: CustoAtu 8.00, IcmAtu 0.96 and 5 units
                // without ICMS give 7.04 × 5 = 35.20.
                decimal valorcal = Truncar(quantidade * valor, CasasDecimais);

                // Example: Preco 20.00, Quant 5 and AliqIpi 10 give IPI of 10.00 and a
                // ValorContabil of 110.00. Both use the unconverted Quant, while the balance uses
                // the converted quantity. aliqicms is IcmTran × Quant, which is 0 with the query's
                // ICMTRAN.
                decimal aliqipi = Truncar((sai.Preco * sai.Quant * sai.AliqIpi) / 100, CasasDecimais);
                decimal aliqicms = sai.IcmTran * sai.Quant;
                decimal valorcontabil = Truncar((sai.Preco * sai.Quant) + aliqipi, CasasDecimais);

                // The balance falls by valorcal, a cost taken from the originating entry, rather
                // than by the running average.
                saldoQuantidade -= quantidade;
                saldoValorTotal -= valorcal;

                // Atualizar custo medio corrente
                if (saldoQuantidade != 0)
                    custoMedioCorrente = Truncar(saldoValorTotal / saldoQuantidade, CasasDecimais);

                // SfValorUnit sempre usa custtran
                decimal cale = sai.CustTran - sai.IcmTran;

                // This row fills the entry and accounting columns (EntQuant, EntValorUnit, Custo)
                // with positive numbers, even though the balance went down.
                resultado.Add(new ObjetoFinalCustoMedio
                {
                    CodigoFilial = codigoFilial,
                    NomeFilial = nomeFilial,
                    CodigoProduto = produto.CodPro,
                    DescricaoProduto = (ImprimirDescricaoLonga.Valor == "S" ? produto.DescricaoLonga : produto.Descr)?.Trim(),
                    CodigoInterno = produto.CodInterno,
                    Data = sai.DtEmis,
                    NumeroNota = sai.NumNota?.Trim(),
                    NomeCliFor = nomeCliFor,
                    Tpo = (sai.Tpo ?? "").Trim(),
                    Cfo = (sai.Cfo ?? "").Trim(),
                    ValorContabil = valorcontabil,
                    AliquotaIpi = aliqipi,
                    Icms = aliqicms,
                    Custo = valorcal,
                    EntQuant = quantidade,
                    EntValorUnit = Truncar(valor, CasasDecimais),
                    SfQuant = saldoQuantidade,
                    SfValorUnit = Truncar(cale, CasasDecimais),
                    SfValorTotal = Math.Round(saldoQuantidade * cale, CasasDecimais, MidpointRounding.AwayFromZero),
                });
            }
        }

        // ============================================================
        // OBTER CUSTO DE DEVOLUCAO
        // Busca custo da devolutiva baseado no NUMORDDEV
        // ============================================================
        private (decimal custoatu, decimal icmsatu) ObterCustoDevolucaoCompra(NotaFiscalSaida saida)
        {
            // The defaults are the exit's own CustTran and IcmTran. They are returned unchanged
            // for NumOrdDev 0 or 7, and also when the lookup finds no row.
            decimal custoatu = saida.CustTran;   // valor padrão
            decimal icmsatu  = saida.IcmTran;    // valor padrão

            // Se NUMORDDEV é 0 ou 7, usa custo normal
            if (saida.NumOrdDev == 0 || saida.NumOrdDev == 7)
            {
                return (custoatu, icmsatu);
            }

            // Busca custo da devolutiva em ItNfEntCad com ItNfEntComplemento (INNER JOIN)
            var resultado = ExecutarSQL.DictAsObject($@"
                SELECT i1.CustoAtu, i1.IcmAtu FROM ItNfEntCad i
                JOIN ItNfEntComplemento i1 ON i.NumOrd = i1.NumOrd AND i.Item = i1.Item
                WHERE i.NumOrd = {saida.NumOrdDev} AND i.CodPro = '{saida.CodPro?.Replace("'", "''")}'", dbContext);

            // Only the first matching row is used when the originating note holds the product more
            // than once. Values are read under the keys "CUSTOATU" and "ICMATU", and
            // GetDecimalValue gives 0 for a missing key or a null value.
            if (resultado.Any())
            {
                custoatu = GetDecimalValue(resultado.First(), "CUSTOATU");
                icmsatu  = GetDecimalValue(resultado.First(), "ICMATU");
            }

            return (custoatu, icmsatu);
        }

        // ============================================================
        // MONTAR LISTA DE FILIAIS
        // ============================================================
        private List<FilialParaProcessar> MontarListaFiliais()
        {
            // A non-blank filial filter gives one entry carrying the trimmed code. Anything else
            // gives one consolidated entry with an empty code, which Processar treats as all
            // loaded rows.
            if (FiltroDefinido(CodigoFilial) && !string.IsNullOrWhiteSpace(CodigoFilial.Valor))
            {
                return new List<FilialParaProcessar>
                {
                    new FilialParaProcessar
                    {
                        Codigo = CodigoFilial.Valor.Trim(),
                        Consolidado = false
                    }
                };
            }
            else
            {
                return new List<FilialParaProcessar>
                {
                    new FilialParaProcessar
                    {
                        Codigo = "",
                        Consolidado = true
                    }
                };
            }
        }

        /// <summary>
        /// Builds an opening line that fills only the Sf columns, with NomeCliFor "Saldo Inicial".
        /// The unit cost is truncated here, but the total is used exactly as passed.
        /// </summary>
        private ObjetoFinalCustoMedio CriarLinhaSaldoInicial(
            string codigoFilial,
            string nomeFilial,
            Produto produto,
            DateTime data,
            decimal quantidade,
            decimal valorUnitario,
            decimal valorTotal)
        {
            return new ObjetoFinalCustoMedio
            {
                CodigoFilial = codigoFilial,
                NomeFilial = nomeFilial,
                CodigoProduto = produto.CodPro,
                DescricaoProduto = (ImprimirDescricaoLonga.Valor == "S" ? produto.DescricaoLonga : produto.Descr)?.Trim(),
                CodigoInterno = produto.CodInterno,
                Data = data,
                NomeCliFor = "Saldo Inicial",
                SfQuant = quantidade,
                SfValorUnit = Truncar(valorUnitario, CasasDecimais),
                SfValorTotal = valorTotal
            };
        }

        /// <summary>
        /// Checks DataFinal against the current time when online average cost is on, and otherwise
        /// against the filial's cost update date, which must then exist. A null dataFinal makes the
        /// lifted comparisons false, so it passes either check.
        /// </summary>
        private (bool valido, string mensagem) ValidarDataCustoAtual(DateTime? dataFinal, DateTime? dataCustoAtual, string filial)
        {
            bool _customedioonline = ObterParametroCustoMedioOnline();

            // Se Custo Médio Online está habilitado, não valida data de atualização do custo
            if (_customedioonline)
            {
                // DateTime.Now includes the time of day, so a DataFinal of today at midnight is
                // still earlier than now and passes. Any later date fails.
                if (dataFinal >= DateTime.Now)
                {
                    return (false, "A Data Final não deve ser maior que a data atual.");
                }
            }
            else
            {
                // Requer data de custo e compara com dataFinal
                if (!dataCustoAtual.HasValue)
                {
                    return (false, "Data de atualização do custo não configurada para a filial selecionada.");
                }

                // Equal dates fail as well: DataFinal must be strictly before the cost update
                // date.
                if (dataFinal >= dataCustoAtual)
                {
                    return (false, "A Data Final não deve ser maior que a data de atualização do custo.");
                }
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Returns true only when the turnover parameter parses as a date and DataInicial is on or
        /// after it; when DataInicial is null, dataCustoAtual is compared instead. Any missing
        /// value gives false.
        /// </summary>
        private bool VerificarSeDeveUsarFilialPaiDoDeposito(DateTime? dataInicial, DateTime? dataCustoAtual)
        {
            var dataViradaFilialPai = ObterParametroDataViradaFilialPai();

            if (dataViradaFilialPai.HasValue)
            {
                var dataParaComparar = dataInicial ?? dataCustoAtual;
                if (dataParaComparar == null || dataViradaFilialPai == null)
                {
                    return false;
                }
                return dataParaComparar >= dataViradaFilialPai;
            }

            return false;
        }

        /// <summary>
        /// A blank selection is accepted without any query. Otherwise each selected filial with a
        /// different parent is appended to _depositos, and if its parent is not among the selected
        /// filiais it is listed in the message as code - name - [Filial Pai: parent].
        /// </summary>
        private (bool valido, string mensagem) ValidarFilialSelecionada(string filialSelecionada)
        {
            if (string.IsNullOrWhiteSpace(filialSelecionada))
            {
                return (true, string.Empty);
            }

            var filiaisAutorizadasOid = new ListarFiliaisAutorizadasPorUsuario()
                .Executar(ParametrosImutaveis.OidUsuario, dbContext)
                .Resultado.Filiais.Select(f => f.Oid).ToList();

            // The same parent mapping as CriarCTEFiliaisRelacionadas, read as rows. Children map
            // to their parent and each parent also maps to itself; the Where below drops those
            // self-mapped rows.
            var filiaisRelacionadas = ExecutarSQL.DictAsObject(@"
            SELECT F.OID AS OIDFILHA, CAST(A.SVALOR AS INT) AS OIDPAI,
                (SELECT FILIAL FROM FILIALCAD WHERE OID = CAST(A.SVALOR AS INT)) AS FILIALPAI
            FROM FILIALCAD F JOIN ADITIVO A ON A.RITEM = F.OID AND A.RDEFINICAO = 31591 WHERE A.SVALOR != ''
            UNION
            SELECT DISTINCT CAST(A.SVALOR AS INT), CAST(A.SVALOR AS INT),
                (SELECT FILIAL FROM FILIALCAD WHERE OID = CAST(A.SVALOR AS INT))
            FROM ADITIVO A WHERE A.RDEFINICAO = 31591 AND A.SVALOR != ''", dbContext)
                .Select(r => new { OidFilha = GetIntValue(r, "OIDFILHA"), OidPai = GetIntValue(r, "OIDPAI"), FilialPai = GetStringValue(r, "FILIALPAI") })
                .ToList();

            var filiaisSelecionada = ObterFiliais(filialSelecionada, filiaisAutorizadasOid);
            var filiaisComFilialPaiAutorizada = filiaisSelecionada
                .Join(filiaisRelacionadas, f => f.Oid, r => r.OidFilha, (f, r) => new { f, r })
                .Where(a => a.r.OidFilha != a.r.OidPai)
                .Select(a => new { a.f, a.r })
                .ToList();

            var filiaisComErrada = new List<string>();

            foreach (var item in filiaisComFilialPaiAutorizada)
            {
                // A deposit is appended for every child that has a different parent, whether or
                // not that parent is selected.
                _depositos.Add(new Deposito { Filial = item.f.Filial});
                if (!filiaisSelecionada.Any(f => f.Oid == item.r.OidPai))
                {
                    filiaisComErrada.Add($"{item.f.Filial} - {item.f.Nome.Trim()} - [Filial Pai: {item.r.FilialPai}]");
                }
            }

            if (!filiaisComErrada.Any())
            {
                return (true, string.Empty);
            }

            // The message is a fixed line, then a blank line, then one line per deposit whose
            // parent is missing from the selection.
            return (false, $"É preciso selecionar a filial pai do depósito selecionado.\n\n" + string.Join("\n", filiaisComErrada));
        }

        // ============================================================
        // METODOS DE ACESSO A DADOS
        // ============================================================

        public List<NotaFiscalEntrada> ObterNotasEntrada(bool usarFilialPai, int[] oidsFiliais)
        {
            // When CONTROLEDEOBJETOS holds this key and text, the ICMATU and ICMTRAN columns carry
            // their stored values. Without it, both ICMS columns read 0 for every entry note.
            var imprIcms = ExecutarSQL.ReadAsDynamic(
                "SELECT 1 FROM CONTROLEDEOBJETOS WHERE CHAVE = 'ESTWRCMA_ABC' AND TEXTO = 'IMPRIMIR_ICMS_TRANSFERENCIA'",
                dbContext).Any();

            // With parent grouping, the note is reported under the parent's code and OID from the
            // CTE, falling back to its own filial when it has no parent.
            var filialField = usarFilialPai
                ? "ISNULL(T1.FILIALPAI, ITNF.FILIAL) AS FILIAL, NF.FILTRANSF, ISNULL(T1.OIDFILIALPAI, F.OID) AS OIDFILIAL, "
                : "ITNF.FILIAL AS FILIAL, NF.FILTRANSF, F.OID AS OIDFILIAL, ";

            var withClause = usarFilialPai ? CriarCTEFiliaisRelacionadas() : "";

            // Unless ComIcms is "S", ICMS is subtracted in SQL, with null ICMS treated as 0, so
            // the in-memory code receives net costs.
            var custoAtuField = ComIcms.Valor == "S" ? "ITNFC.CUSTOATU" : "ITNFC.CUSTOATU - ISNULL(ITNFC.ICMATU, 0)";
            var custTranField = ComIcms.Valor == "S" ? "ITNF.CUSTTRAN" : "ITNF.CUSTTRAN - ISNULL(ITNF.ICMTRAN, 0)";
            var icmAtuField = imprIcms ? "ITNFC.ICMATU" : "0";
            var icmTranField = imprIcms ? "ITNF.ICMTRAN" : "0";

            // Entry items count when their note is posted or awaiting conference, has stock type 1
            // or 3 and is not cancelled, the item updates cost, and arrival is on or after
            // _dataInicioConsulta. A null DataInicial writes DateTime.MinValue's date as the
            // bound.
            var where = new List<string>
            {
                "(NF.Atualiz = 1 OR NF.AGUARDA_CONFERENCIA = 1)",
                "NF.Est IN ('1', '3')",
                "NF.DtCancel IS NULL",
                "(ItNF.AtuaItem = 1 OR (ItNF.AtuaItem = 0 AND NF.AGUARDA_CONFERENCIA = 1))",
                "ItNF.Atucusto = 1",
                $"NF.DTCHEG >= '{_dataInicioConsulta:yyyy-MM-dd}'",
            };

            // Só aplica DataFinal se filtro preenchido
            if (FiltroDefinido(DataFinal)) where.Add(DataFinal.ToSqlWhere("NF.DTCHEG"));
            // The DataFinal and product conditions come from the filter objects' own SQL text. The
            // filial restriction is added by AdicionarFiltroFilial.
            if (FiltroDefinido(ListaProdutos)) where.Add(ListaProdutos.ToSqlWhere("ITNF.CODPRO"));
            AdicionarFiltroFilial(where, usarFilialPai, oidsFiliais);

            // Excluir transferências localizadas dentro da mesma filial pai
            if (usarFilialPai) where.Add("NOT (NF.TPO LIKE '9%' AND ISNULL(T1.OIDFILIALPAI,0) > 7 AND T1.OIDFILIALPAI = ISNULL(T2.OIDFILIALPAI,0))");
            // T1 holds the parent of the note's filial and T2 the parent of FILTRANSF. The
            // condition above drops transfers whose two filiais share one parent with an OID
            // greater than 7. Without parent grouping, these joins and the CTE are left out.
            var depositoJoins = usarFilialPai ? @"
                LEFT JOIN FILIALCAD F2 ON F2.FILIAL = NF.FILTRANSF AND F2.FILIAL != ''
                LEFT JOIN FILIAISRELACIONADAS T1 ON T1.OIDFILIALFILHA = F.OID
                LEFT JOIN FILIAISRELACIONADAS T2 ON T2.OIDFILIALFILHA = F2.OID" : "";
            // Rows are ordered by note number, series, arrival date, filial, NumOrd, product and
            // item. Processar later filters them per product and regroups them by day.
            return ExecutarSQL.ReadAsObject<NotaFiscalEntrada>($@"{withClause}
            SELECT ITNF.CODPRO, ITNF.ITEM, NF.DTCHEG, ITNF.ATUCUSTO, ITNF.ATUAITEM, {filialField}
                ITNF.NUMORD, ITNF.PRECO, ITNF.ALIQICMS, ITNF.QUANT, ITNF.VALORIPI, ITNF.UNIDADE, ITNF.NUMORDDEV,
                {custTranField} AS CUSTTRAN, {icmTranField} AS ICMTRAN, ITNF.C2MOETRAN,
                {custoAtuField} AS CUSTOATU, {icmAtuField} AS ICMATU,
                ITNF.BASEICMS, ITNF.PRECOTOTAL, ITNF.VALSUBSTRI VALSUBSTRIITEM, ITNFC.VALTRIBANTECIPADA,
                NF.ATUALIZ, NF.EST, NF.DTCANCEL, ITNF.CFO, NF.TPO, ITNF.FACONV,
                NF.NUMNOTA, NF.SERIE, NF.CODFOR, NF.AGUARDA_CONFERENCIA, C.NOME NOMECLIFOR, ITNF.ITEMDEV,
                CNE.DATAHORA_CUSTO AS DATAHORACUSTO
            FROM NFENTRACAD NF
                JOIN ITNFENTCAD ITNF ON NF.NUMORD = ITNF.NUMORD
                LEFT JOIN ITNFENTCOMPLEMENTO ITNFC ON ITNF.NUMORD = ITNFC.NUMORD AND ITNF.ITEM = ITNFC.ITEM
                JOIN FILIALCAD F ON NF.FILIAL = F.FILIAL
                LEFT JOIN ITEM C ON NF.CODFOR = C.OID
                LEFT JOIN COMPLEMENTONFENTRA CNE ON NF.NUMORD = CNE.NUMORD{depositoJoins}
            WHERE {string.Join(" AND ", where)}
            ORDER BY NF.NUMNOTA, NF.SERIE, NF.DTCHEG, FILIAL, NF.NUMORD, ITNF.CODPRO, ITNF.ITEM", dbContext);
        }

        /// <summary>
        /// Same shape as ObterNotasEntrada, with these differences: only posted notes and items
        /// (ATUALIZ 1, ATUAITEM 1) count; ICMTRAN and AGUARDA_CONFERENCIA are fixed at 0; there is
        /// no ICMS control check; and dates are emission dates (DTEMIS).
        /// </summary>
        public List<NotaFiscalSaida> ObterNotasSaidas(bool usarFilialPai, int[] oidsFiliais)
        {
            var filialField = usarFilialPai
                ? "ISNULL(T1.FILIALPAI, ITNF.FILIAL) AS FILIAL, NF.FILTRANSF, ISNULL(T1.OIDFILIALPAI, F.OID) AS OIDFILIAL, "
                : "ITNF.FILIAL AS FILIAL, NF.FILTRANSF, F.OID AS OIDFILIAL, ";
            var custTranField = ComIcms.Valor == "S" ? "ITNF.CUSTTRAN" : "ITNF.CUSTTRAN - ISNULL(ITNF.ICMTRAN, 0)";
            var withClause = usarFilialPai ? CriarCTEFiliaisRelacionadas() : "";

            var where = new List<string>
            {
                "NF.ATUALIZ = 1",
                "NF.EST IN ('1', '3')",
                "NF.DTCANCEL IS NULL",
                "ITNF.ATUAITEM = 1",
                "ITNF.ATUCUSTO = 1",
                $"NF.DTEMIS >= '{_dataInicioConsulta:yyyy-MM-dd}'",
            };

            // Só aplica DataFinal se filtro preenchido
            if (FiltroDefinido(DataFinal)) where.Add(DataFinal.ToSqlWhere("NF.DTEMIS"));
            if (FiltroDefinido(ListaProdutos)) where.Add(ListaProdutos.ToSqlWhere("ITNF.CODPRO"));
            AdicionarFiltroFilial(where, usarFilialPai, oidsFiliais);

            // Excluir transferências localizadas dentro da mesma filial pai
            if (usarFilialPai) where.Add("NOT (NF.TPO LIKE '9%' AND ISNULL(T1.OIDFILIALPAI,0) > 7 AND T1.OIDFILIALPAI = ISNULL(T2.OIDFILIALPAI,0))");
            var depositoJoins = usarFilialPai ? @"
                LEFT JOIN FILIALCAD F2 ON F2.FILIAL = NF.FILTRANSF AND F2.FILIAL != ''
                LEFT JOIN FILIAISRELACIONADAS T1 ON T1.OIDFILIALFILHA = F.OID
                LEFT JOIN FILIAISRELACIONADAS T2 ON T2.OIDFILIALFILHA = F2.OID" : "";
            // Exit rows are bounded by DTEMIS from _dataInicioConsulta onward and use the same
            // ordering as the entries.
            return ExecutarSQL.ReadAsObject<NotaFiscalSaida>($@"{withClause}
            SELECT ITNF.CODPRO, ITNF.ITEM, NF.DTEMIS, ITNF.ATUCUSTO, ITNF.ATUAITEM, {filialField}
                ITNF.NUMORD, ITNF.PRECO, ITNF.ALIQIPI, ITNF.QUANT, ITNF.UNIDADE, ITNF.NUMORDDEV,
                {custTranField} AS CUSTTRAN, 0 AS ICMTRAN, ITNF.C2MOETRAN,
                NF.ATUALIZ, NF.EST, NF.DTCANCEL, ITNF.CFO, NF.TPO, ITNF.FACONV,
                NF.NUMNOTA, NF.SERIE, NF.CODCLIE, 0 AS AGUARDA_CONFERENCIA, C.NOME NOMECLIFOR,
                CNS.DATAHORA_CUSTO AS DATAHORACUSTO
            FROM NFSAIDACAD NF
                JOIN ITNFSAICAD ITNF ON NF.NUMORD = ITNF.NUMORD
                JOIN FILIALCAD F ON NF.FILIAL = F.FILIAL
                LEFT JOIN ITEM C ON NF.CODCLIE = C.OID
                LEFT JOIN COMPLEMENTONFSAIDA CNS ON NF.NUMORD = CNS.NUMORD{depositoJoins}
            WHERE {string.Join(" AND ", where)}
            ORDER BY NF.NUMNOTA, NF.SERIE, NF.DTEMIS, FILIAL, NF.NUMORD, ITNF.CODPRO, ITNF.ITEM", dbContext);
        }

        /// <summary>
        /// With parent grouping and known deposits, only those deposit codes pass, quoted with
        /// embedded single quotes doubled. Otherwise a defined filial filter is combined with the
        /// authorised OIDs, and without that filter only the authorised OIDs apply.
        /// </summary>
        private void AdicionarFiltroFilial(List<string> where, bool usarFilialPai, int[] oidsFiliais)
        {
            if (usarFilialPai && _depositos.Any())
            {
                where.Add($"F.Filial IN ({string.Join(", ", _depositos.Select(d => "'" + (d.Filial ?? "").Replace("'", "''") + "'"))})");
            }
            else if (FiltroDefinido(CodigoFilial))
            {
                where.Add(CodigoFilial.ToSqlWhere("F.FILIAL"));
                where.Add(SqlHelper.ToSqlWhereIn("F.OID", oidsFiliais, null));
            }
            else
            {
                where.Add(SqlHelper.ToSqlWhereIn("F.OID", oidsFiliais, null));
            }
        }

        /// <summary>
        /// Reads the initial balance per product and filial from ITEMFILEST joined to product data,
        /// using the same filial restriction as the notes without parent grouping. ICMINIC is
        /// selected as 0, and CUSTOINIC is net of ICMS unless ComIcms is "S".
        /// </summary>
        public List<Estoque> ObterEstoque(int[] oidsFiliais)
        {
            var where = new List<string>();
            if (FiltroDefinido(CodigoFilial))
            {
                where.Add(CodigoFilial.ToSqlWhere("F.FILIAL"));
                where.Add(SqlHelper.ToSqlWhereIn("F.OID", oidsFiliais, null));
            }
            else
            {
                where.Add(SqlHelper.ToSqlWhereIn("F.OID", oidsFiliais, null));
            }
            if (FiltroDefinido(ListaProdutos)) where.Add(ListaProdutos.ToSqlWhere("I.CODPRO"));
            
            var custoInicField = ComIcms.Valor == "S" ? "I.CUSTOINIC" : "I.CUSTOINIC - ISNULL(I.ICMINIC, 0)";

            return ExecutarSQL.ReadAsObject<Estoque>($@"
            SELECT P.CODPRO, P.DESCR, P.CODINTERNO, P.UNID1, P.FACONV,
                I.FILIAL, I.SALDOINIC, {custoInicField} AS CUSTOINIC, 0 AS ICMINIC, I.CMED2INIC,
                F.OID AS OIDFILIAL, P.UNID2, P.UNID3, P.FACONV3, ISNULL(CP.DESCRICAOLONGA, '') AS DESCRICAOLONGA
            FROM PRODUTOCAD P INNER JOIN ITEMFILEST I ON P.CODPRO = I.CODPRO INNER JOIN FILIALCAD F ON I.FILIAL = F.FILIAL
                LEFT JOIN COMPLEMENTOPRODUTO CP ON P.CODPRO = CP.CODPRO
            WHERE {string.Join(" AND ", where)} ORDER BY P.CODPRO", dbContext);
        }

        /// <summary>
        /// Reads ITFILCMEST for the calendar month before DataInicial; a DataInicial in January
        /// gives month 12 of the previous year. Rows are restricted to authorised filial OIDs, the
        /// filial filter and the product list.
        /// </summary>
        private List<ItFilCMEst> ObterCustoMedioPorMes(int[] oidsFiliais)
        {
            // Mês anterior ao início do período
            var dataAnterior = new DateTime(DataInicial.Valor.Value.Year, DataInicial.Valor.Value.Month, 1).AddDays(-1);
            var where = new List<string> { $"MES = {dataAnterior.Month}", $"ANO = {dataAnterior.Year}" };

            if (FiltroDefinido(CodigoFilial))
            {
                where.Add(CodigoFilial.ToSqlWhere("FILIAL"));
                where.Add("FILIAL IN (SELECT FILIAL FROM FILIALCAD WHERE OID IN (" + string.Join(",", oidsFiliais) + "))");
            }
            else
            {
                where.Add("FILIAL IN (SELECT FILIAL FROM FILIALCAD WHERE OID IN (" + string.Join(",", oidsFiliais) + "))");
            }

            if (FiltroDefinido(ListaProdutos)) where.Add(ListaProdutos.ToSqlWhere("CODPRO"));

            var resultados = ExecutarSQL.DictAsObject(
                "SELECT FILIAL, CODPRO, MES, ANO, SALDOCUST, CUSTMEDIO, ICMMEDIO, CMED2MOE FROM ITFILCMEST WHERE " + string.Join(" AND ", where), dbContext);

            // Columns go through the Get* helpers, so missing or null values become "" or 0.
            return resultados.Select(r => new ItFilCMEst
            {
                Filial = GetStringValue(r, "FILIAL"),
                CodPro = GetStringValue(r, "CODPRO"),
                Mes = GetIntValue(r, "MES"),
                Ano = GetIntValue(r, "ANO"),
                SaldoCust = GetDecimalValue(r, "SALDOCUST"),
                CustMedio = GetDecimalValue(r, "CUSTMEDIO"),
                IcmMedio = GetDecimalValue(r, "ICMMEDIO"),
                CMed2Moe = GetDecimalValue(r, "CMED2MOE"),
            }).ToList();
        }

        /// <summary>
        /// Yields one Produto per distinct combination of code, descriptions, internal code, units
        /// and factors across the stock rows. Rows that differ in any of these fields become
        /// separate entries.
        /// </summary>
        public List<Produto> ObterProdutosAgrupados(List<Estoque> estoque)
        {
            // Agrupar por produto e unidades para pegar informação agregada
            var agrupados = estoque.GroupBy(e => new { e.CodPro, e.Descr, e.CodInterno, e.Unid1, e.Faconv, e.Unid2, e.Unid3, e.FaConv3, e.DescricaoLonga })
                .Select(g => new Produto
                {
                    CodPro = g.Key.CodPro,
                    Descr = g.Key.Descr,
                    CodInterno = g.Key.CodInterno,
                    Unid1 = g.Key.Unid1,
                    Faconv = g.Key.Faconv,
                    Unid2 = g.Key.Unid2,
                    Unid3 = g.Key.Unid3,
                    FaConv3 = g.Key.FaConv3,
                    DescricaoLonga = g.Key.DescricaoLonga,
                });

            // The value "R" orders by CodInterno; any other value, including null, orders by
            // CodPro.
            var chave = ObterParametroChaveMovimentacao();

            // Chave de movimentação "R" ordena pelo código interno; as demais, pelo código do produto
            if (chave == "R")
            {
                return agrupados.OrderBy(p => p.CodInterno).ToList();
            }
            else
            {
                return agrupados.OrderBy(p => p.CodPro).ToList();
            }
        }

        // ============================================================
        // CTE FILIAIS RELACIONADAS
        // Buscado via Aditivo (RDEFINICAO=31591). Oid constante independente do Banco:
        // 1) Localiza os registros de aditivos para filiais que tem filial pai definida (OIDFILIALFILHA, FILIALFILHA, OIDFILIALPAI, FILIALPAI)
        // 2) Localiza apenas as filiais pai, OID será igual tanto para OIDFILIALFILHA quanto para OIDFILIALPAI (para quando a filial não definiu uma filial pai)
        // ============================================================
        public static string CriarCTEFiliaisRelacionadas()
        {
            // The first branch maps each child filial to the parent OID held in ADITIVO.SVALOR.
            // The second maps every referenced parent to itself, so parents also find a row when
            // joined as OIDFILIALFILHA. Rows with a blank SVALOR are excluded, and UNION removes
            // duplicates.
            return @"
        WITH FILIAISRELACIONADAS AS (
            SELECT F.OID AS OIDFILIALFILHA, F.FILIAL AS FILIALFILHA, CAST(A.SVALOR AS INT) AS OIDFILIALPAI,
                (SELECT FILIAL FROM FILIALCAD WHERE OID = CAST(A.SVALOR AS INT)) AS FILIALPAI
            FROM FILIALCAD F JOIN ADITIVO A ON A.RITEM = F.OID AND A.RDEFINICAO = 31591 WHERE A.SVALOR != ''
            UNION
            SELECT DISTINCT CAST(A.SVALOR AS INT), (SELECT FILIAL FROM FILIALCAD WHERE OID = CAST(A.SVALOR AS INT)),
                CAST(A.SVALOR AS INT), (SELECT FILIAL FROM FILIALCAD WHERE OID = CAST(A.SVALOR AS INT))
            FROM ADITIVO A WHERE A.RDEFINICAO = 31591 AND A.SVALOR != '')";
        }

        /// <summary>
        /// Lists OID, code and name from FILIALCAD, optionally for one trimmed code with its quotes
        /// doubled. The authorised-OID restriction from SqlHelper.ToSqlWhereIn is appended, and
        /// results are ordered by code.
        /// </summary>
        public List<Filiais> ObterFiliais(string filialSelecionada, List<int> oidsAutorizados)
        {
            // Busca filiais por código com autorização
            var sql = "SELECT OID, FILIAL, NOME FROM FILIALCAD";
            if (!string.IsNullOrWhiteSpace(filialSelecionada))
            {
                sql += $" WHERE FILIAL = '{filialSelecionada.Trim().Replace("'", "''")}'";
            }
            sql += SqlHelper.ToSqlWhereIn("OID", oidsAutorizados.ToArray(), null) + " ORDER BY FILIAL";

            return ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(r => new Filiais
                {
                    Oid = GetIntValue(r, "OID"),
                    Filial = GetStringValue(r, "FILIAL"),
                    Nome = GetStringValue(r, "NOME"),
                }).ToList();
        }

        /// <summary>
        /// A missing or non-numeric parameter is cached as 0, which makes the month clause in
        /// Processar fail for every period.
        /// </summary>
        private int ObterUltimoMesCustoMedio(int oidFilial)
        {
            if (_cacheUltimoMesCustoMedio.TryGetValue(oidFilial, out var cache)) return cache;

            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Filial.ULTIMO_MES_CUSTO_MEDIO,
                OidItem = oidFilial
            }, dbContext);

            var valor = int.TryParse(resultado?.Resultado?.Valor, out var parsed) ? parsed : 0;
            _cacheUltimoMesCustoMedio[oidFilial] = valor;
            return valor;
        }

        /// <summary>
        /// A blank code returns "" without caching. Otherwise there is one FILIALCAD query per
        /// distinct trimmed code, and the name is trimmed by GetStringValue.
        /// </summary>
        private string ObterNomeFilial(string codigo)
        {
            if (string.IsNullOrWhiteSpace(codigo)) return "";
            var chave = codigo.Trim();
            if (_cacheNomeFilial.TryGetValue(chave, out var cached)) return cached;
            var resultado = ExecutarSQL.DictAsObject("SELECT NOME FROM FILIALCAD WHERE FILIAL = '" + chave.Replace("'", "''") + "'", dbContext);
            var nome = resultado.Any() ? GetStringValue(resultado.First(), "NOME") : "";
            _cacheNomeFilial[chave] = nome;
            return nome;
        }

        // Busca DataAtualizacaoCusto da filial via Parametro.Valor
        private DateTime? ObterParametroDataAtualizacaoCusto(int oidFilial)
        {
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Filial.DATA_ATUALIZACAO_CUSTO,
                OidItem = oidFilial
            }, dbContext);
            var valor = resultado?.Resultado?.Valor;
            // A successful DateTime.TryParse is not enough: a parsed year of 1 is treated as no
            // date.
            return DateTime.TryParse(valor, out var dt) && dt.Year > 1 ? dt : null;
        }

        /// <summary>
        /// Online average cost is on only when the company parameter is exactly "S" and the general
        /// parameter read with OidItem 1 parses to the current OidEmpresa. The second lookup is
        /// skipped when the first is not "S", and a non-numeric second value counts as off.
        /// </summary>
        private bool ObterParametroCustoMedioOnline()
        {
            var resultado1 = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = SistemaVendas.Empresa.UTILIZA_CALCULO_CUSTO_MEDIO_ONLINE,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext);
            var valor1 = resultado1?.Resultado?.Valor;

            if (valor1 != "S") return false;

            var resultado2 = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = NucleoComum.Geral.EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE,
                OidItem = 1
            }, dbContext);
            var valor2 = resultado2?.Resultado?.Valor;

            return int.TryParse(valor2, out var oidEmpresa) && oidEmpresa == ParametrosImutaveis.OidEmpresa;
        }

        /// <summary>
        /// True only for the exact value "S". ProcessarEntrada then adds ValTribAntecipada to the
        /// accounting value.
        /// </summary>
        private bool ObterParametroTributacaoAntecipada()
        {
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Empresa.TRIBUTACAO_ANTECIPADA_CUSTO_MEDIO,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext);

            return resultado?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// Follows the same exact "S" rule, for the filial-associated deposit parameter.
        /// </summary>
        private bool ObterParametroFilialAssociadaDeposito()
        {
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = NucleoComercial.Empresa.UTILIZA_FILIAL_ASSOCIADA_DEPOSITO_CUSTO_MEDIO,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext);

            return resultado?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// Parsed with DateTime.TryParse under the current culture; an unparseable value gives
        /// null, which makes VerificarSeDeveUsarFilialPaiDoDeposito return false.
        /// </summary>
        private DateTime? ObterParametroDataViradaFilialPai()
        {
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Empresa.DATA_VIRADA_FILIAL_PAI_CUSTO_MEDIO,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext);

            var valor = resultado?.Resultado?.Valor;
            return DateTime.TryParse(valor, out var dt) ? dt : null;
        }

        /// <summary>
        /// Returns the raw value, which may be null. Only "R" changes the product order.
        /// </summary>
        private string ObterParametroChaveMovimentacao()
        {
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext);
            return resultado?.Resultado?.Valor;
        }

        // Parâmetro ANOPROC — ano do último processamento de custo médio
        private int ObterParametroAnoProcessamento()
        {
            // Read for ParametrosImutaveis.OidFilial, giving one value for the whole run even in
            // consolidated mode. An unparseable value gives 0, and then both year clauses in
            // Processar fail, so every opening balance comes from ItemFilEst.
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = ControleDeEstoque.Filial.ANOPROC,
                OidItem = ParametrosImutaveis.OidFilial
            }, dbContext);
            return int.TryParse(resultado?.Resultado?.Valor, out var ano) ? ano : 0;
        }

        /// <summary>
        /// Cuts a value to the given number of decimal places toward zero. A negative casas is
        /// treated as 0.
        /// </summary>
        private static decimal Truncar(decimal valor, int casas)
        {
            if (casas < 0) casas = 0;
            // With casas 0 or a zero value this is plain truncation toward zero, so 7.9 becomes 7.
            if (valor == 0 || casas == 0) return Math.Truncate(valor);
            // Rounding first to two extra places absorbs tails such as 109.99998 becomes 110.0000,
            // so the cut does not lose a cent. Then 2.3456 × 100 = 234.56 → 234 → 2.34, and
            // negatives truncate toward zero: -2.3456 becomes -2.34.
            valor = Math.Round(valor, casas + 2, MidpointRounding.AwayFromZero);
            // Math.Pow works in double; the power of ten is cast back to decimal before it is
            // used.
            var fator = (decimal)Math.Pow(10, casas);
            return Math.Round(Math.Truncate(valor * fator) / fator, casas, MidpointRounding.AwayFromZero);
        }

        private static decimal CalcularQuantidadeConvertida(decimal quantidade, decimal faConvNota, string unidadeNota, Produto produto)
        {
            // A note-level factor takes precedence: 3 boxes with FaConv 12 become 36. Otherwise
            // the note's unit is matched against Unid2 and then Unid3, applying Faconv or FaConv3
            // (or 1 when that factor is zero or negative). With no match the quantity stays as
            // entered.
            if (faConvNota > 0)
                return quantidade * faConvNota;

            if (UnidadesIguais(unidadeNota, produto.Unid2))
                return quantidade * (produto.Faconv <= 0 ? 1 : produto.Faconv);

            if (UnidadesIguais(unidadeNota, produto.Unid3))
                return quantidade * (produto.FaConv3 <= 0 ? 1 : produto.FaConv3);

            return quantidade;
        }

        private static bool UnidadesIguais(string a, string b)
        {
            // Compares case-insensitively after trimming. A blank value on either side never
            // matches.
            return !string.IsNullOrWhiteSpace(a)
                && !string.IsNullOrWhiteSpace(b)
                && a.Trim().Equals(b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static List<MovimentoUnificado> MontarMovimentosDoDia(
            List<NotaFiscalEntrada> entradas,
            List<NotaFiscalSaida> saidas,
            DateTime dia,
            bool ordemCronologica)
        {
            // Without chronological order, OrderByDescending on the bool puts entries before
            // exits, then sorts by NumOrd and by Item as text. In chronological order, movements
            // without DataHoraCusto sort last through DateTime.MaxValue.
            var movimentos = new List<MovimentoUnificado>();
            // Times are ignored because .Date is compared with dia, which Processar already built
            // from .Date.
            movimentos.AddRange(entradas.Where(n => n.DtCheg.HasValue && n.DtCheg.Value.Date == dia).Select(e => new MovimentoUnificado { IsEntrada = true,Entrada = e, DataHoraCusto = e.DataHoraCusto, NumOrd = e.NumOrd,Item = e.Item}));
            movimentos.AddRange(saidas.Where(n => n.DtEmis.HasValue && n.DtEmis.Value.Date == dia).Select(s => new MovimentoUnificado { IsEntrada = false, Saida = s, DataHoraCusto = s.DataHoraCusto, NumOrd = s.NumOrd, Item = s.Item }));

            // Sem ordem cronológica: entradas primeiro, depois por NumOrd e Item.
            if (!ordemCronologica)
                return movimentos.OrderByDescending(m => m.IsEntrada).ThenBy(m => m.NumOrd).ThenBy(m => m.Item).ToList();

            // Ordem cronológica: pela data/hora do evento de custo (DATAHORA_CUSTO), com desempate estável.
            return movimentos
                .OrderBy(m => m.DataHoraCusto ?? DateTime.MaxValue)
                .ThenBy(m => m.NumOrd)
                .ThenBy(m => m.Item)
                .ToList();
        }

        /// <summary>
        /// One entry or exit of a day, with its ordering keys copied from the note. Exactly one of
        /// Entrada and Saida is set, matching IsEntrada.
        /// </summary>
        public class MovimentoUnificado
        {
            public bool IsEntrada { get; set; }
            public NotaFiscalEntrada Entrada { get; set; }
            public NotaFiscalSaida Saida { get; set; }
            public DateTime? DataHoraCusto { get; set; }
            public int NumOrd { get; set; }
            public string Item { get; set; }
        }

        // Verifica se a transferência está em trânsito (entrada ainda não aconteceu no período).
        // Se DATACHEG do par (mesmo NUMORD) > dFim → em trânsito → nome muda para "(Transito)"
        private bool VerificarTransferenciaEmTransito(int numOrdSaida, DateTime periodoFim)
        {
            // The first lookup for a NumOrd takes any arrival date from ItNfEntCad for that
            // NumOrd. Later calls reuse the cached value, even when they pass a different
            // periodoFim.
            if (!_cacheTransito.TryGetValue(numOrdSaida, out DateTime? dtCheg))
            {
                var rows = ExecutarSQL.DictAsObject($"SELECT TOP 1 DtCheg FROM ItNfEntCad WHERE NumOrd = {numOrdSaida}", dbContext);
                dtCheg = rows.Any() ? GetDateTimeValue(rows.First(), "DTCHEG") : null;
                _cacheTransito[numOrdSaida] = dtCheg;
            }
            // Having no entry row counts as not in transit, and so does arrival on periodoFim's
            // own day.
            return dtCheg.HasValue && dtCheg.Value.Date > periodoFim.Date;
        }

        // ============================================================
        // METODOS AUXILIARES
        // ============================================================
        public static int ObterOidFilial(string codigoFilial, EnterpriseDBContext dbContext)
        {
            // Returns 0 when no filial has that code, since FirstOrDefault on an int gives 0.
            return dbContext.Filiais.Where(f => f.CodigoFilial == codigoFilial).Select(f => f.Oid).FirstOrDefault();
        }

        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            // Row helpers: a missing key or null value gives 0, "", 0 or null. Any other value
            // goes through Convert, which throws when it cannot convert it.
            if (!row.ContainsKey(key) || row[key] == null) return 0m;
            return Convert.ToDecimal(row[key]);
        }

        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return "";
            // String values are trimmed on read.
            return row[key].ToString().Trim();
        }

        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return 0;
            return Convert.ToInt32(row[key]);
        }

        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return null;
            return Convert.ToDateTime(row[key]);
        }

        // ============================================================
        // DATA STRUCTURES
        // ============================================================
        public class Deposito
        {
            public string Filial { get; set; }
        }
        /// <summary>
        /// Codigo is the trimmed filial code. An empty Codigo with Consolidado true means all
        /// loaded filiais processed together.
        /// </summary>
        public class FilialParaProcessar
        {
            public string Codigo { get; set; }
            public bool Consolidado { get; set; }
        }

        public class Filiais
        {
            public int Oid { get; set; }
            public string Filial { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// One ledger line. Ent* columns hold receipts, Sai* columns hold issues, and Sf* columns
        /// hold the balance after the line; opening lines fill only Sf*.
        /// </summary>
        public class ObjetoFinalCustoMedio
        {
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public DateTime? Data { get; set; }
            public string CodigoFilial { get; set; }
            public string NomeFilial { get; set; }
            public string CodigoInterno { get; set; }
            public string NumeroNota { get; set; }
            public string Asterisco { get; set; }
            public string NomeCliFor { get; set; }
            public string Tpo { get; set; }
            public string Cfo { get; set; }
            public decimal ValorContabil { get; set; }
            public decimal AliquotaIpi { get; set; }
            public decimal Icms { get; set; }
            public decimal Custo { get; set; }
            public decimal EntQuant { get; set; }
            public decimal EntValorUnit { get; set; }
            public decimal SaiQuant { get; set; }
            public decimal SaiValorUnit { get; set; }
            public decimal SaiValorTotal { get; set; }
            public decimal SfQuant { get; set; }
            public decimal SfValorUnit { get; set; }
            public decimal SfValorTotal { get; set; }
        }

        /// <summary>
        /// One entry note item from ObterNotasEntrada. CustTran and CustoAtu are already net of
        /// ICMS unless ComIcms is "S", and IcmTran and IcmAtu are 0 unless the ICMS control row
        /// exists.
        /// </summary>
        public class NotaFiscalEntrada
        {
            public string CodPro { get; set; }
            public string Item { get; set; }
            public DateTime? DtCheg { get; set; }
            public int AtuCusto { get; set; }
            public int AtuaItem { get; set; }
            public string Filial { get; set; }
            public string FilTransf { get; set; }
            public int OidFilial { get; set; }
            public int NumOrd { get; set; }
            public decimal Preco { get; set; }
            public decimal AliqIcms { get; set; }
            public decimal Quant { get; set; }
            public decimal ValorIpi { get; set; }
            public string Unidade { get; set; }
            public int NumOrdDev { get; set; }
            public decimal CustTran { get; set; }
            public decimal IcmTran { get; set; }
            public decimal C2MoeTran { get; set; }
            public decimal CustoAtu { get; set; }
            public decimal IcmAtu { get; set; }
            public decimal BaseIcms { get; set; }
            public decimal PrecoTotal { get; set; }
            public decimal ValSubsTriItem { get; set; }
            public decimal ValTribAntecipada { get; set; }
            public int Atualiz { get; set; }
            public string Est { get; set; }
            public DateTime? DtCancel { get; set; }
            public string Cfo { get; set; }
            public string Tpo { get; set; }
            public decimal FaConv { get; set; }
            public string NumNota { get; set; }
            public string Serie { get; set; }
            public int CodFor { get; set; }
            public int AguardaConferencia { get; set; }
            public string NomeCliFor { get; set; }
            public string ItemDev { get; set; }
            public DateTime? DataHoraCusto { get; set; }
        }

        /// <summary>
        /// One exit note item from ObterNotasSaidas. The query always fills IcmTran and
        /// AguardaConferencia with 0.
        /// </summary>
        public class NotaFiscalSaida
        {
            public string CodPro { get; set; }
            public string Item { get; set; }
            public DateTime? DtEmis { get; set; }
            public int AtuCusto { get; set; }
            public int AtuaItem { get; set; }
            public string Filial { get; set; }
            public string FilTransf { get; set; }
            public int OidFilial { get; set; }
            public int NumOrd { get; set; }
            public decimal Preco { get; set; }
            public decimal AliqIpi { get; set; }
            public decimal Quant { get; set; }
            public string Unidade { get; set; }
            public int NumOrdDev { get; set; }
            public decimal CustTran { get; set; }
            public decimal IcmTran { get; set; }
            public decimal C2MoeTran { get; set; }
            public int Atualiz { get; set; }
            public string Est { get; set; }
            public DateTime? DtCancel { get; set; }
            public string Cfo { get; set; }
            public string Tpo { get; set; }
            public decimal FaConv { get; set; }
            public string NumNota { get; set; }
            public string Serie { get; set; }
            public int CodClie { get; set; }
            public int AguardaConferencia { get; set; }
            public string NomeCliFor { get; set; }
            public DateTime? DataHoraCusto { get; set; }
        }

        /// <summary>
        /// One ITEMFILEST row per product and filial, with product fields attached; IcmInic arrives
        /// as 0.
        /// </summary>
        public class Estoque
        {
            public string CodPro { get; set; }
            public string Descr { get; set; }
            public string CodInterno { get; set; }
            public string Unid1 { get; set; }
            public decimal Faconv { get; set; }
            public string Filial { get; set; }
            public decimal SaldoInic { get; set; }
            public decimal CustoInic { get; set; }
            public decimal IcmInic { get; set; }
            public decimal CMed2Inic { get; set; }
            public int OidFilial { get; set; }
            public string Unid2 { get; set; }
            public string Unid3 { get; set; }
            public decimal FaConv3 { get; set; }
            public string DescricaoLonga { get; set; }
        }

        /// <summary>
        /// Built by ObterProdutosAgrupados. Faconv and FaConv3 convert Unid2 and Unid3 quantities
        /// in CalcularQuantidadeConvertida.
        /// </summary>
        public class Produto
        {
            public string CodPro { get; set; }
            public string Descr { get; set; }
            public string CodInterno { get; set; }
            public string Unid1 { get; set; }
            public string Unid2 { get; set; }
            public string Unid3 { get; set; }
            public decimal Faconv { get; set; }
            public decimal FaConv3 { get; set; }
            public string DescricaoLonga { get; set; }
        }

        /// <summary>
        /// Monthly average-cost row for one filial and product, loaded only for the month before
        /// DataInicial.
        /// </summary>
        public class ItFilCMEst
        {
            public int Ano { get; set; }
            public int Mes { get; set; }
            public string Filial { get; set; }
            public string CodPro { get; set; }
            public decimal SaldoCust { get; set; }
            public decimal CustMedio { get; set; }
            public decimal IcmMedio { get; set; }
            public decimal CMed2Moe { get; set; }
        }
    }
}
