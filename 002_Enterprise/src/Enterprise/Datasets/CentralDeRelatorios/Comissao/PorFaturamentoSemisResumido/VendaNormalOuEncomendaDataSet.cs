/*
 * Builds a commission report that totals, per branch and seller, encomenda items (Encomenda > 0)
 * and normal items, returns, optional cancellations, net sales and commission. _Carregar runs up
 * to three control-break passes in a fixed order: order items, then returns, then cancellations
 * when the ConsiderarCancelamentos filter is "S". Each pass reads rows sorted by branch, seller
 * and order, accumulates into private fields, and flushes them into a shared Resultado row
 * whenever branch or seller changes. The passes share the *Anterior cursor fields and
 * _valorComissao, so each pass resets them from its first row before looping. Sales add
 * commission, while returns and cancellations subtract it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Utils;

namespace Enterprise.Datasets.Comissao.Porfaturamento;

/// <summary>
/// Report R0020: the filter objects and Param strings declared below are filled by the overrides
/// that follow, and _Carregar produces the rows placed in Dados.
/// </summary>
[Relatorio("R0020")]
public class VendaNormalOuEncomendaDataSet : Dataset<VendaNormalOuEncomendaDataSet>
{
    public VendaNormalOuEncomendaDataSet(
        EnterpriseDBContext dbContext, 
        FiltrosRelatorioR0020 filtros, 
        ParametrosImutaveis
        parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "27";
    }

    #region Filtros

    /// <summary>
    /// Branch and seller code lists, built with the database context and turned into SQL conditions
    /// by ToSqlWhere in each query.
    /// </summary>
    public FiltroIn<string[]> ListaFiliais { get; set; }
    public FiltroIn<string[]> ListaVendedores { get; set; }
    /// <summary>
    /// Inclusive date bounds, applied to the sale date for orders, the arrival date for returns and
    /// the cancellation date for cancellations.
    /// </summary>
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
    /// <summary>
    /// Only the value "S" enables the cancellation pass and the "Sim" display parameter; any other
    /// value or a null filter counts as no.
    /// </summary>
    public FiltroIgual<string> ConsiderarCancelamentos { get; set; }

    #endregion
    
    #region Parametros

    /// <summary>
    /// Display strings for the report header, each computed in _InicializaParametros as
    /// "Sim"/"Não", a date range or a list of names.
    /// </summary>
    [Parametro] public string ParamSelecionouFilial { get; set; }
    [Parametro] public string ParamSelecionouVendedor { get; set; }
    [Parametro] public string ParamDataInicial { get; set; }
    [Parametro] public string ParamDataFinal { get; set; }
    [Parametro] public string ParamSelecionouConsiderarCancelamentos { get; set; }
    [Parametro] public string ParamListaFiliaisSelecionadas { get; set; }
    [Parametro] public string ParamListaVendedoresSelecionados { get; set; }
    [Parametro] public string ParamPeriodo { get; set; }

    #endregion

    /// <summary>
    /// No validation rule applies: returns true with no error for any filter combination.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;
        return true;
    }

    protected override void _InicializaFiltros()
    {
        var filtros = (FiltrosRelatorioR0020)Filtros;
        ListaFiliais = new FiltroIn<string[]>(filtros.ListaFiliais, dbContext);
        DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
        DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
        ListaVendedores = new FiltroIn<string[]>(filtros.ListaVendedores, dbContext);
        ConsiderarCancelamentos = new FiltroIgual<string>(filtros.ConsiderarCancelamentos);
    }

    protected override void _InicializaParametros()
    {
        // The flags read "Sim" only when the corresponding filter is defined.
        ParamSelecionouFilial = FiltroDefinido(ListaFiliais) ? "Sim" : "Não";
        ParamSelecionouVendedor = FiltroDefinido(ListaVendedores) ? "Sim" : "Não";
        ParamSelecionouConsiderarCancelamentos = ConsiderarCancelamentos?.Valor == "S" ? "Sim" : "Não";
        
        // The period text keeps a placeholder for each missing bound; with only a start date it is
        // that date followed by " até __/__/____", and with neither bound both sides are
        // placeholders.
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParamPeriodo = "__/__/____ até __/__/____";
        }
        
        // Name lists are looked up only for defined filters; otherwise the header shows "Não".
        ParamListaFiliaisSelecionadas = !FiltroDefinido(ListaFiliais) 
            ? "Não" 
            : MontarListaFiltro.NomesFiliais(dbContext, ListaFiliais, false);
            
        ParamListaVendedoresSelecionados = !FiltroDefinido(ListaVendedores) 
            ? "Não" 
            : MontarListaFiltro.NomesVendedores(dbContext, ListaVendedores);
    }

    /// <summary>
    /// One row per branch and seller pair, found by a linear search in each Gravar method and
    /// shared by all passes, so a pair that only has returns or cancellations still gets its own
    /// row.
    /// </summary>
    private List<RelComissaoVendaNormalOuEncomenda> Resultado { get; set; } = new();
    
    #region DTOs
    /// <summary>
    /// One sale-order item joined to its order header; PerDescto and Desconto come from the header
    /// and so repeat on every item of the same order.
    /// </summary>
    public class PedidoDto
    {
        public string Filial { get; set; }
        public string NomeFilial { get; set; }
        public string CodPro { get; set; }
        public string CodVend { get; set; }
        public int NumPed { get; set; }
        public decimal Quant { get; set; }
        public decimal PrecoUnitOrig { get; set; }
        public decimal Preco { get; set; }
        public decimal PerDescto { get; set; }
        public decimal Desconto { get; set; }
        public int Encomenda { get; set; }
        public decimal DescRate { get; set; }
    }

    /// <summary>
    /// One returned item from an entry note; NumOrd identifies the entry note, and NumOrdDev with
    /// ItemDev point to the ItNfSaiCad item it returns.
    /// </summary>
    public class DevolucaoDto
    {
        public string Filial { get; set; }
        public string NomeFilial { get; set; }
        public string CodPro { get; set; }
        public string CodVend { get; set; }
        public int NumPed { get; set; }
        public decimal PrecoTotal { get; set; }
        public decimal Desconto { get; set; }
        public string ItemDev { get; set; }
        public int NumOrdDev { get; set; }
        public int NumOrd { get; set; }
    }

    /// <summary>
    /// One item with SITFAT = 2 from a sale order; ValPed, FreteOrc and Desconto are order header
    /// values used to prorate the header discount.
    /// </summary>
    public class CancelamentoDto
    {
        public string Filial { get; set; }
        public string NomeFilial { get; set; }
        public string CodPro { get; set; }
        public string CodVend { get; set; }
        public int NumPed { get; set; }
        public decimal Quant { get; set; }
        public decimal Preco { get; set; }
        public decimal DescUnit { get; set; }
        public decimal Desconto { get; set; }
        public decimal ValPed { get; set; }
        public decimal FreteOrc { get; set; }
        public int Encomenda { get; set; }
        public DateTime? DataCancelamento { get; set; }
    }

    /// <summary>
    /// Seller record; TipoComi chooses how ObterPercentualComissao finds the rate, and PercComInd
    /// is the rate used for type "I".
    /// </summary>
    public class VendedorDto
    {
        public string CodVend { get; set; }
        public string Nome { get; set; }
        public string TipoComi { get; set; }
        public decimal PercComInd { get; set; }
    }

    public class FilialDto
    {
        public string Filial { get; set; }
        public string Nome { get; set; }
    }

    /// <summary>
    /// Output row. Money columns are summed across passes, while Desconto holds a percentage that
    /// each sales flush replaces.
    /// </summary>
    public class RelComissaoVendaNormalOuEncomenda
    {
        // Campos de identificação da filial e vendedor
        public string Filial { get; set; }
        public string NomeFilial { get; set; }
        public string CodigoVendedor { get; set; }
        public string NomeVendedor { get; set; }
        
        /// <summary>
        /// Gross sales at list price (PrecoUnitOrig × Quant), split by the encomenda flag.
        /// </summary>
        public decimal VendasEncomenda { get; set; }
        public decimal VendasNormais { get; set; }
        public decimal Desconto { get; set; }
        public decimal TrocaEncomenda { get; set; }
        public decimal TrocasNormais { get; set; }
        public decimal CancelamentoEncomenda { get; set; }
        public decimal CancelamentoNormal { get; set; }
        /// <summary>
        /// Net of each item's share of the header discount; _Carregar subtracts both return columns
        /// after all passes.
        /// </summary>
        public decimal VendaLiquida { get; set; }
        /// <summary>
        /// Sales commission minus the commission on returns and, when enabled, on cancellations.
        /// </summary>
        public decimal Comissao { get; set; }
    }
    #endregion

    #region Variáveis de controle e acumuladores

    /// <summary>
    /// Working state for the three passes. The price fields build the discount percentage for one
    /// branch/seller group, and the vendas, troca and cancelamento fields hold that group's totals
    /// until the next flush.
    /// </summary>
    private decimal _precoTabela;
    private decimal _precoUnitario;
    private decimal _totalPedido;
    private decimal _totalDevolucao;
    private decimal _precoPedido;
    private decimal _trocaEncomenda;
    private decimal _vendasEncomenda;
    private decimal _vendasNormais;
    private decimal _percDesconto;
    private decimal _descontoGeral;
    private decimal _valorComissao;
    private decimal _trocaNormais;
    private decimal _vendaLiquida;
    private decimal _valorDesconto;
    private decimal _valorMercadoria;
    private decimal _percDescRate;
    private decimal _valDescRate;
    private decimal _cancelamentoEncomenda;
    private decimal _cancelamentoNormal;
    private decimal _totalCancelamento;

    /// <summary>
    /// Cursor of the current group, shared by all passes; each pass overwrites these from its first
    /// row, so the passes must run one after another and never interleave.
    /// </summary>
    private string _filialAnterior;
    private string _vendedorAnterior;
    private int _pedidoAnterior;
    private int _numOrdAnterior;
    #endregion
    
    /// <summary>
    /// The passes write into the same Resultado rows by branch and seller; their order matters only
    /// because they reuse the shared cursor and commission fields.
    /// </summary>
    public override ResultadoOperacao<VendaNormalOuEncomendaDataSet> _Carregar()
    {
        var pedidos = ObterPedidos();
        var devolucoes = ObterDevolucoes();

        // The sales and returns passes read First() and Last(), so they run only on non-empty
        // lists.
        if (pedidos.Any())
        {
            MontarRelatorioVendas(pedidos);
        }

        if (devolucoes.Any())
        {
            ProcessarDevolucoes(devolucoes);
        }

        // Cancellations are queried only when the filter is "S"; with the option off their columns
        // stay 0 and commission is not reduced by them.
        if (ConsiderarCancelamentos?.Valor == "S")
        {
            var cancelamentos = ObterCancelamentos();
            if (cancelamentos.Any())
            {
                ProcessarCancelamentos(cancelamentos);
            }
        }

        // The sort happens after all passes because rows created by the returns or cancellations
        // passes are appended at the end of the list.
        Resultado = Resultado
            .OrderBy(r => r.Filial)
            .ThenBy(r => r.CodigoVendedor)
            .ToList();

        foreach (var resultado in Resultado)
        {
            // Returns come off net sales here, once, rather than during the returns pass; for
            // example VendaLiquida 1000 with TrocaEncomenda 50 and TrocasNormais 30 ends as 920.
            // Cancellations are not subtracted.
            resultado.VendaLiquida = resultado.VendaLiquida - (resultado.TrocaEncomenda + resultado.TrocasNormais);
        }

        Dados = Resultado;

        return ResultadoOperacao<VendaNormalOuEncomendaDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Walks items sorted by branch, seller and order. A branch or seller change flushes the
    /// previous group; a new order within the same group refreshes the order-level discount values.
    /// Every item feeds the discount percentage and then CalcularComissao.
    /// </summary>
    private void MontarRelatorioVendas(List<PedidoDto> pedidos)
    {
        // Seeds the cursor and totals from the first item so the first iteration sees no change;
        // the caller guarantees the list is not empty.
        InicializarVariaveisVenda(pedidos.First(), pedidos);
        AtualizarAcumuladores(false, pedidos.First());
        // cntZera stays true unless the new-order branch has already added this item to the
        // list-price and order-price sums, which keeps the item from being counted twice.
        bool cntZera = true;
        PedidoDto pedidoAnterior = pedidos.First();

        for (var i = 0; i < pedidos.Count; i++)
        {
            var pedido = pedidos[i];
            bool salvar = false;
                
            // Either a branch or a seller change closes the group; an order change inside a group
            // does not.
            if (_filialAnterior != pedido.Filial)
            {
                salvar = true;
            }
            else if ( _vendedorAnterior != pedido.CodVend.ToString())
            {
                salvar = true;
            }
            else if ( _pedidoAnterior != pedido.NumPed)
            {
                // A new order inside the same group recomputes the DescRate amount over every item
                // of this order in the whole list, not only the items after the current index, and
                // reloads the header discount and the total used to prorate it.
                _pedidoAnterior = pedido.NumPed;
                List<PedidoDto> lista = pedidos.Where(p => p.NumPed == _pedidoAnterior).ToList();
                _valDescRate = lista.Sum(p => p.DescRate * p.Quant);
                _percDescRate += lista.Sum(p => p.PrecoUnitOrig > 0 ? (p.DescRate / p.PrecoUnitOrig) * 100 : 0);
                
                _descontoGeral = pedido.PerDescto;
                // Total of Preco × Quant over this order's items with SitFat <> 2, the base for
                // prorating the header Desconto in CalcularComissao.
                _totalPedido = GetTotalMercadoriasDoBanco(pedido.NumPed);
                    
                // Adds this item to the list-price and order-price sums with the header percentage
                // applied; for example Preco 45 × Quant 2 with PerDescto 10 adds 81 to the
                // order-price sum.
                CalcularPorcentagemDesconto(false, pedido);
                CalculaPrecoUnitario();
                    
                _precoUnitario = 0;
                cntZera = false;
                    
                AtualizarAcumuladores(false, pedido);
            }
                
            if (salvar)
            {
                // Closes the previous group using the item that belonged to it, since the flush
                // reads that item's branch name and seller together with the cursor fields.
                CalcularPorcentagemDesconto(true, pedidoAnterior);                            
                GravarDadosVenda(pedidoAnterior);                    
                // Reloads the cursor and zeroes the sales totals from the current item, which
                // starts the next group.
                InicializarVariaveisVenda(pedido, pedidos);
                    
                salvar = false;
                // Zeroes the discount accumulators for the new group before adding this item's
                // values.
                AtualizarAcumuladores(true, pedido);
            }
                
            if (cntZera)
            {
                CalcularPorcentagemDesconto(false, pedido);
                CalculaPrecoUnitario();
            }

            // Cleared after every item so that CalculaPrecoUnitario only ever sees the current
            // item's Preco × Quant.
            _precoUnitario = 0;
            cntZera = true;
                
            // Commission runs for every item, including the first item of a new group after the
            // flush.
            CalcularComissao(pedido, pedidos); 
            pedidoAnterior = pedido;
        }

        // The last group has no following change, so it is closed here with the last item.
        CalcularPorcentagemDesconto(true, pedidos.Last());
        GravarDadosVenda(pedidos.Last());
    }

    /// <summary>
    /// Starts a group: copies the cursor from the item, reloads the order total and zeroes the
    /// sales totals. The list-price and order-price sums are cleared separately by
    /// CalcularPorcentagemDesconto(true).
    /// </summary>
    private void InicializarVariaveisVenda(PedidoDto pedido, List<PedidoDto> pedidos)
    {
        _filialAnterior = pedido.Filial;
        _vendedorAnterior = pedido.CodVend.ToString();
        _pedidoAnterior = pedido.NumPed;
        _descontoGeral = pedido.PerDescto;
        _totalPedido = GetTotalMercadoriasDoBanco(pedido.NumPed);
        _vendasEncomenda = 0;
        _vendasNormais = 0;
        _percDesconto = 0;
        _valorComissao = 0;
        _vendaLiquida = 0;
    }

    /// <summary>
    /// With zerarAcumuladores true, the group's discount accumulators restart. Otherwise the header
    /// discount plus the current DescRate amount, and the order total, are added to the running
    /// values.
    /// </summary>
    private void AtualizarAcumuladores(bool zerarAcumuladores, PedidoDto pedido)
    {
        if (zerarAcumuladores)
        {
            _valorDesconto = 0;
            _valorMercadoria = 0;
            _percDescRate=0;
            _valDescRate = 0;
        }
        
        _valorDesconto += pedido.Desconto + _valDescRate;
        _valorMercadoria += _totalPedido;
    }
    
    /// <summary>
    /// Applies the header percentage to the current item's accumulated price and rounds to cents
    /// before adding it to the order-price sum; for example 90 with _descontoGeral 10 gives 81.00.
    /// </summary>
    private void CalculaPrecoUnitario()
    {
        _precoUnitario = Math.Round((_precoUnitario - (_precoUnitario * (_descontoGeral / 100))),2);
        _precoPedido += _precoUnitario;
    }
    
    /// <summary>
    /// With finalizar false, adds the item at list price and at sale price; with finalizar true,
    /// turns the group sums into a percentage and resets them. For example list 100 and discounted
    /// order price 81 give (1 - 0.81) × 100 = 19.00. A zero list total yields 0 instead of dividing
    /// by zero.
    /// </summary>
    private void CalcularPorcentagemDesconto(
        bool finalizar, 
        PedidoDto pedido)
    {
        if (!finalizar)
        {
            _precoTabela += pedido.PrecoUnitOrig * pedido.Quant;
            _precoUnitario += pedido.Preco * pedido.Quant;
        }
        else
        {
            if (_precoTabela != 0)
            {
                _percDesconto = Math.Round((1 - (_precoPedido / _precoTabela)) * 100, 2);
            }
            else
            {
                _percDesconto = 0;
            }
            _precoTabela = 0;
            _precoUnitario = 0;
            _precoPedido = 0;
        }
    }

    /// <summary>
    /// The item's share of the header Desconto is Preco × Quant × Desconto / _totalPedido, rounded
    /// to cents, and the rate applies to the remainder. For example 10 × 3 = 30 with Desconto 12
    /// over a total of 120 gives 3.00, so at 5% commission grows by 1.35 and net sales by 27.
    /// </summary>
    private void CalcularComissao(
        PedidoDto pedido,
        List<PedidoDto> todosPedidos)
    {
        // Seller and rate are looked up from the database on every item.
        VendedorDto vendedor = ObterVendedor(pedido.CodVend);
        decimal percentualComissao = ObterPercentualComissao(vendedor, pedido.CodPro, pedido.Encomenda > 0);
        decimal valorMercadoria = pedido.Preco * pedido.Quant;
        
        // A zero order total skips proration and counts the full item value.
        decimal desconto = _totalPedido != 0 
            ? Math.Round(valorMercadoria * (pedido.Desconto / _totalPedido), 2) 
            : 0;
        
        // Rounded after each addition, so the group commission is a chain of cents-rounded running
        // values.
        _valorComissao = Math.Round(_valorComissao + (valorMercadoria - desconto) * percentualComissao / 100, 2);
        
        // The gross columns use list price, not sale price.
        var valorOriginal = pedido.PrecoUnitOrig * pedido.Quant;
        if (pedido.Encomenda > 0)
        {
            _vendasEncomenda += valorOriginal;
        }
        else
        {
            _vendasNormais += valorOriginal;
        }
        
        _vendaLiquida += valorMercadoria - desconto;
    }

    /// <summary>
    /// Finds or creates the row for the cursor's branch and seller and adds the group's sales
    /// totals; the Desconto percentage is assigned, so the latest group written for that pair wins.
    /// </summary>
    private void GravarDadosVenda(PedidoDto pedido)
    {
        var resultado = Resultado.FirstOrDefault(r => 
            r.Filial == _filialAnterior && 
            r.CodigoVendedor == _vendedorAnterior);

        if (resultado == null)
        {
            // The seller name comes from a fresh lookup; a missing seller or branch name leaves an
            // empty string.
            var vendedor = ObterVendedor(pedido.CodVend);

            resultado = new RelComissaoVendaNormalOuEncomenda()
            {
                Filial = _filialAnterior,
                NomeFilial = pedido?.NomeFilial ?? "",
                CodigoVendedor = _vendedorAnterior,
                NomeVendedor = vendedor?.Nome ?? ""
            };
            
            Resultado.Add(resultado);
        }

        resultado.VendasEncomenda += _vendasEncomenda;
        resultado.VendasNormais += _vendasNormais;
        resultado.VendaLiquida += _vendaLiquida;
        resultado.Desconto = _percDesconto;
        resultado.Comissao += _valorComissao;
    }
    
    /// <summary>
    /// Same control-break walk for returns, sorted by branch, seller, order and entry note. A new
    /// order or a new entry note within a group reloads the entry-note total used to prorate that
    /// note's discount.
    /// </summary>
    private void ProcessarDevolucoes(List<DevolucaoDto> devolucoes)
    {
        // Guards direct calls, since First() throws on an empty list.
        if (!devolucoes.Any()) return;

        // Resets the shared cursor and _valorComissao left by the sales pass.
        InicializarVariaveisDevolucao(devolucoes.First());
        DevolucaoDto devolucaoAnterior = devolucoes.First();

        for (var i = 0; i < devolucoes.Count; i++)
        {
            var devolucao = devolucoes[i];
            bool salvar = false;
                
            if (_filialAnterior != devolucao.Filial)
            {
                salvar = true;
            }
            else if (_vendedorAnterior != devolucao.CodVend.ToString())
            {
                salvar = true;
            }
            else if (_pedidoAnterior != devolucao.NumPed)
            {
                _pedidoAnterior = devolucao.NumPed;
                // The total is reloaded by NumOrd in both branches because the discount being
                // prorated belongs to the entry note.
                _totalDevolucao = GetTotalDevolucao(devolucao.NumOrd);
            }
            else if (_numOrdAnterior != devolucao.NumOrd)
            {
                _numOrdAnterior = devolucao.NumOrd;
                _totalDevolucao = GetTotalDevolucao(devolucao.NumOrd);
            }

            if (salvar)
            {
                // Flushes the previous group with its last item before starting the new one.
                GravarDadosDevolucao(devolucaoAnterior);
                InicializarVariaveisDevolucao(devolucao);
                salvar = false;
            }

            CalcularDevolucao(devolucao);
            devolucaoAnterior = devolucao;
        }

        // The last group is closed here because no later change triggers its flush.
        GravarDadosDevolucao(devolucoes.Last());
    }

    /// <summary>
    /// Starts a return group from one row: the cursor including the entry note, that note's total,
    /// and zeroed return totals and commission.
    /// </summary>
    private void InicializarVariaveisDevolucao(DevolucaoDto devolucao)
    {
        _numOrdAnterior = devolucao.NumOrd;
        _filialAnterior = devolucao.Filial;
        _vendedorAnterior = devolucao.CodVend.ToString();
        _pedidoAnterior = devolucao.NumPed;
        _totalDevolucao = GetTotalDevolucao(devolucao.NumOrd);
        _trocaEncomenda = 0;
        _trocaNormais = 0;
        _valorComissao = 0;
    }

    /// <summary>
    /// A return's value is net of its share of the note discount, PrecoTotal × Desconto /
    /// _totalDevolucao rounded to cents. For example PrecoTotal 40, note Desconto 5 and note total
    /// 200 give 1.00, so 39 counts as a return and 39 × rate / 100 as commission to take back.
    /// </summary>
    private void CalcularDevolucao(DevolucaoDto devolucao)
    {
        // The encomenda status comes from the original sale item, not from the return row.
        bool isEncomenda = VerificarEncomendaDevolucao(devolucao);
        VendedorDto vendedor = ObterVendedor(devolucao.CodVend);
        decimal percentualComissao = ObterPercentualComissao(vendedor, devolucao.CodPro, isEncomenda);
        
        // Only a positive total prorates; a zero or negative total keeps the full PrecoTotal.
        decimal desconto = _totalDevolucao > 0 
            ? Math.Round(devolucao.PrecoTotal * (devolucao.Desconto / _totalDevolucao), 2) 
            : 0;
            
        _valorComissao = Math.Round(_valorComissao + (devolucao.PrecoTotal - desconto) * percentualComissao / 100, 2);

        if (isEncomenda)
        {
            _trocaEncomenda += devolucao.PrecoTotal - desconto;                
        }
        else
        {
            _trocaNormais += devolucao.PrecoTotal - desconto;
        }
    }

    /// <summary>
    /// Adds the group's return totals to the pair's row and subtracts the commission; a pair with
    /// no sales gets a new row with zero sales and a negative commission.
    /// </summary>
    private void GravarDadosDevolucao(DevolucaoDto devolucao)
    {
        var resultado = Resultado.FirstOrDefault(r => 
            r.Filial == _filialAnterior && 
            r.CodigoVendedor == _vendedorAnterior);

        if (resultado == null)
        {
            var vendedor = ObterVendedor(devolucao.CodVend);
            resultado = new RelComissaoVendaNormalOuEncomenda()
            {
                Filial = _filialAnterior,
                NomeFilial = devolucao?.NomeFilial ?? "",
                CodigoVendedor = _vendedorAnterior,
                NomeVendedor = vendedor?.Nome ?? ""
            };
            Resultado.Add(resultado);
        }

        resultado.TrocaEncomenda += _trocaEncomenda;
        resultado.TrocasNormais += _trocaNormais;
        resultado.Comissao -= _valorComissao;
    }

    /// <summary>
    /// Same walk for cancelled items, grouped by branch and seller; a new order inside a group
    /// reloads that order's base from the database.
    /// </summary>
    private void ProcessarCancelamentos(List<CancelamentoDto> cancelamentos)
    {
        if (!cancelamentos.Any()) return;

        // Resets the cursor and totals left by the returns pass.
        InicializarVariaveisCancelamento(cancelamentos.First());
        CancelamentoDto cancelamentoAnterior = cancelamentos.First();

        for (var i = 0; i < cancelamentos.Count; i++)
        {
            var cancelamento = cancelamentos[i];
            bool salvar = false;
                
            if (_filialAnterior != cancelamento.Filial)
            {
                salvar = true;
            }
            else if (_vendedorAnterior != cancelamento.CodVend.ToString())
            {
                salvar = true;
            }
            else if (_pedidoAnterior != cancelamento.NumPed)
            {
                _pedidoAnterior = cancelamento.NumPed;
                _totalCancelamento = GetTotalCancelamento(cancelamento.NumPed);
            }

            if (salvar)
            {
                GravarDadosCancelamento(cancelamentoAnterior);
                InicializarVariaveisCancelamento(cancelamento);
                salvar = false;
            }

            CalcularCancelamento(cancelamento);
            cancelamentoAnterior = cancelamento;
        }

        // Closes the last cancellation group.
        GravarDadosCancelamento(cancelamentos.Last());
    }

    /// <summary>
    /// Starts a cancellation group and zeroes its totals and commission.
    /// </summary>
    private void InicializarVariaveisCancelamento(CancelamentoDto cancelamento)
    {
        _filialAnterior = cancelamento.Filial;
        _vendedorAnterior = cancelamento.CodVend.ToString();
        _pedidoAnterior = cancelamento.NumPed;
        _totalCancelamento = GetTotalCancelamento(cancelamento.NumPed);
        _cancelamentoEncomenda = 0;
        _cancelamentoNormal = 0;
        _valorComissao = 0;
    }

    /// <summary>
    /// A cancelled item's net value is (Preco - DescUnit) × Quant, reduced by Desconto as a
    /// fraction of ValPed - FreteOrc + Desconto and rounded to cents. For example (20 - 2) × 5 =
    /// 90; with ValPed 190, FreteOrc 10 and Desconto 20 the base is 200, the fraction 0.1 and the
    /// net 81.00.
    /// </summary>
    private void CalcularCancelamento(CancelamentoDto cancelamento)
    {
        bool isEncomenda = cancelamento.Encomenda > 0;
        VendedorDto vendedor = ObterVendedor(cancelamento.CodVend);
        decimal percentualComissao = ObterPercentualComissao(vendedor, cancelamento.CodPro, isEncomenda);
        
        decimal precoTotal = (cancelamento.Preco - cancelamento.DescUnit) * cancelamento.Quant;
        decimal totalPedido = cancelamento.ValPed - cancelamento.FreteOrc + cancelamento.Desconto;
        
        // A base that is not positive disables proration.
        decimal descontoRateado = totalPedido > 0 ? cancelamento.Desconto / totalPedido : 0;
        decimal valorLiquido = precoTotal - (precoTotal * descontoRateado);
        valorLiquido = Math.Round(valorLiquido, 2);
        
        _valorComissao = Math.Round(_valorComissao + valorLiquido * percentualComissao / 100, 2);

        if (isEncomenda)
        {
            _cancelamentoEncomenda += valorLiquido;
        }
        else
        {
            _cancelamentoNormal += valorLiquido;
        }
    }

    /// <summary>
    /// Adds the group's cancellation columns and subtracts the commission on them; net sales are
    /// not changed.
    /// </summary>
    private void GravarDadosCancelamento(CancelamentoDto cancelamento)
    {
        var resultado = Resultado.FirstOrDefault(r => 
            r.Filial == _filialAnterior && 
            r.CodigoVendedor == _vendedorAnterior);

        if (resultado == null)
        {
            var vendedor = ObterVendedor(cancelamento.CodVend);
            resultado = new RelComissaoVendaNormalOuEncomenda()
            {
                Filial = _filialAnterior,
                NomeFilial = cancelamento?.NomeFilial ?? "",
                CodigoVendedor = _vendedorAnterior,
                NomeVendedor = vendedor?.Nome ?? ""
            };
            Resultado.Add(resultado);
        }

        resultado.CancelamentoEncomenda += _cancelamentoEncomenda;
        resultado.CancelamentoNormal += _cancelamentoNormal;
        resultado.Comissao -= _valorComissao;
    }

    #region Consultas SQL

    /// <summary>
    /// Items with SITFAT &lt;&gt; 2 of orders matching the fixed conditions and the user filters,
    /// with dates on the sale date. The ORDER BY on branch, seller and order is what the control
    /// break in MontarRelatorioVendas depends on.
    /// </summary>
    public List<PedidoDto> ObterPedidos()
    {
        var whereClauses = new List<string>
        {
            "PE.SITVEN = '2'",
            "PE.TPO LIKE '2%'",
            "IT.SITFAT <> 2",
            "COALESCE(PC.VendaEspecial, 0) <> 1"
        };

        // Each defined filter adds one condition, and all conditions are joined with AND into the
        // WHERE.
        if (FiltroDefinido(ListaFiliais))
        {
            whereClauses.Add(ListaFiliais.ToSqlWhere("PE.FILIAL"));
        }
        
        if (FiltroDefinido(ListaVendedores))
        {
            whereClauses.Add(ListaVendedores.ToSqlWhere("PE.CODVEND"));
        }

        if (FiltroDefinido(DataInicial))
        {
            whereClauses.Add(DataInicial.ToSqlWhere("VD.DTVEN"));
        }

        if (FiltroDefinido(DataFinal))
        {
            whereClauses.Add(DataFinal.ToSqlWhere("VD.DTVEN"));
        }

        // The inner joins drop items whose order lacks a complement, sale record, item complement
        // or branch record.
        string sql = $@"
            SELECT PE.FILIAL, I.NOME AS NOMEFILIAL, IT.CODPRO, PE.CODVEND, PE.NUMPED, IT.QUANT, IT.PRECOUNITORIG, 
                IT.PRECO, PE.PERDESCTO, PE.DESCONTO, CO.ENCOMENDA, IT.DESCRATE
            FROM ITEMCLICAD IT
            INNER JOIN PEDICLICAD PE ON IT.NUMPED = PE.NUMPED
            INNER JOIN PEDICLICOMPLEMENTO PC ON PE.NUMPED = PC.NUMPED
            INNER JOIN ITEMCLICOMPLEMENTO CO ON IT.NUMPED = CO.NUMPED AND IT.ITEM = CO.RITEM
            INNER JOIN VENDASSCAD VD ON PE.NUMPED = VD.NUMPED
            INNER JOIN FILIALCAD FL ON PE.FILIAL = FL.FILIAL
            INNER JOIN ITEM I ON FL.OID = I.OID
            WHERE {string.Join(Environment.NewLine + "AND ", whereClauses)}
            ORDER BY PE.FILIAL, PE.CODVEND, PE.NUMPED";

        var resultado = ExecutarSQL.ReadAsObject<PedidoDto>(sql, dbContext);
        return resultado;
    }

    /// <summary>
    /// Returns come from two queries joined by UNION ALL. The first links each entry item to the
    /// NFSAIDACAD note whose NUMORD equals NUMORDDEV and takes seller and order from that note; the
    /// second takes them from the entry item itself when NUMORDDEV is 0 or 7. Both filter by
    /// arrival date, and the final ORDER BY matches the control break in ProcessarDevolucoes.
    /// </summary>
    public List<DevolucaoDto> ObterDevolucoes()
    {
        var whereClauses1 = new List<string>
        {
            "NFE.ATUALIZ = 1",
            "NFE.TPO LIKE '6%'",
            "NFS.NUMPED > 0"
        };

        var whereClauses2 = new List<string>
        {
            "NFE.ATUALIZ = 1",
            "NFE.TPO LIKE '6%'",
            "IFE.NUMORDDEV IN (0, 7)"
        };

        // Branch and seller filters target a different column in each query, matching where that
        // query takes its values.
        if (FiltroDefinido(ListaFiliais))
        {
            whereClauses1.Add(ListaFiliais.ToSqlWhere("NFS.FILIAL"));
            whereClauses2.Add(ListaFiliais.ToSqlWhere("NFE.FILIAL"));
        }
        
        if (FiltroDefinido(ListaVendedores))
        {
            whereClauses1.Add(ListaVendedores.ToSqlWhere("NFS.CODVEND"));
            whereClauses2.Add(ListaVendedores.ToSqlWhere("IFE.CODVEND"));
        }

        if (FiltroDefinido(DataInicial))
        {
            whereClauses1.Add(DataInicial.ToSqlWhere("IFE.DTCHEG"));
            whereClauses2.Add(DataInicial.ToSqlWhere("IFE.DTCHEG"));
        }

        if (FiltroDefinido(DataFinal))
        {
            whereClauses1.Add(DataFinal.ToSqlWhere("IFE.DTCHEG"));
            whereClauses2.Add(DataFinal.ToSqlWhere("IFE.DTCHEG"));
        }

        string sql = $@"
            SELECT NFE.FILIAL, I.NOME AS NOMEFILIAL, IFE.CODPRO, NFS.CODVEND, NFS.NUMPED, IFE.PRECOTOTAL,
                NFE.DESCONTO, IFE.ITEMDEV, IFE.NUMORDDEV, NFE.NUMORD
            FROM ITNFENTCAD IFE
            JOIN NFENTRACAD NFE ON IFE.NUMORD = NFE.NUMORD
            JOIN NFSAIDACAD NFS ON NFS.NUMORD = IFE.NUMORDDEV
            JOIN FILIALCAD FL ON NFE.FILIAL = FL.FILIAL
            JOIN ITEM I ON FL.OID = I.OID
            WHERE {string.Join(Environment.NewLine + "AND ", whereClauses1)}
            
            UNION ALL
            
            SELECT NFE.FILIAL, I.NOME AS NOMEFILIAL, IFE.CODPRO, IFE.CODVEND, IFE.NUMPED, IFE.PRECOTOTAL,
                NFE.DESCONTO, IFE.ITEMDEV, IFE.NUMORDDEV, NFE.NUMORD
            FROM ITNFENTCAD IFE
            LEFT JOIN NFENTRACAD NFE ON IFE.NUMORD = NFE.NUMORD
            JOIN FILIALCAD FL ON NFE.FILIAL = FL.FILIAL
            JOIN ITEM I ON FL.OID = I.OID
            WHERE {string.Join(Environment.NewLine + "AND ", whereClauses2)}
            
            ORDER BY FILIAL, CODVEND, NUMPED, NUMORD";

        var resultado = ExecutarSQL.ReadAsObject<DevolucaoDto>(sql, dbContext);
        return resultado;
    }

    /// <summary>
    /// Mirrors ObterPedidos, restricted to items with SITFAT = 2 and filtered by cancellation date
    /// instead of sale date, in the same sort order.
    /// </summary>
    public List<CancelamentoDto> ObterCancelamentos()
    {
        var whereClauses = new List<string>
        {
            "IT.SITFAT = 2",
            "PE.SITVEN = '2'",
            "PE.TPO LIKE '2%'",
            "COALESCE(PC.VendaEspecial, 0) <> 1"
        };

        if (FiltroDefinido(ListaFiliais))
        {
            whereClauses.Add(ListaFiliais.ToSqlWhere("PE.FILIAL"));
        }
        
        if (FiltroDefinido(ListaVendedores))
        {
            whereClauses.Add(ListaVendedores.ToSqlWhere("PE.CODVEND"));
        }

        if (FiltroDefinido(DataInicial))
        {
            whereClauses.Add(DataInicial.ToSqlWhere("CO.DATACANCELAMENTO"));
        }

        if (FiltroDefinido(DataFinal))
        {
            whereClauses.Add(DataFinal.ToSqlWhere("CO.DATACANCELAMENTO"));
        }

        string sql = $@"
            SELECT PE.FILIAL, I.NOME AS NOMEFILIAL, IT.CODPRO, PE.CODVEND, PE.NUMPED, IT.QUANT, IT.PRECO,
                IT.DESCUNIT, PE.DESCONTO, PE.VALPED, PE.FRETEORC, CO.ENCOMENDA, CO.DATACANCELAMENTO
            FROM ITEMCLICAD IT
            INNER JOIN PEDICLICAD PE ON IT.NUMPED = PE.NUMPED
            INNER JOIN PEDICLICOMPLEMENTO PC ON PE.NUMPED = PC.NUMPED
            INNER JOIN ITEMCLICOMPLEMENTO CO ON IT.NUMPED = CO.NUMPED AND IT.ITEM = CO.RITEM
            INNER JOIN VENDASSCAD VD ON PE.NUMPED = VD.NUMPED
            INNER JOIN FILIALCAD FL ON PE.FILIAL = FL.FILIAL
            INNER JOIN ITEM I ON FL.OID = I.OID
            WHERE {string.Join(Environment.NewLine + "AND ", whereClauses)}
            ORDER BY PE.FILIAL, PE.CODVEND, PE.NUMPED";

        var resultado = ExecutarSQL.ReadAsObject<CancelamentoDto>(sql, dbContext);
        return resultado;
    }

    /// <summary>
    /// Sum of Preco × Quant over the order's items with SitFat &lt;&gt; 2; an order with no such
    /// items gives a NULL sum, read as 0.
    /// </summary>
    private decimal GetTotalMercadoriasDoBanco(int numPed)
    {
        string sql = $@"
            SELECT SUM(Preco * Quant) AS TotalMercadoria 
            FROM ItemCliCad 
            WHERE SitFat <> 2 AND NUMPED = {numPed}";

        var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
            .Select(row => GetDecimalValue(row, "TotalMercadoria"))
            .FirstOrDefault();

        return resultado;
    }

    /// <summary>
    /// Sum of PrecoTotal over all items of one entry note, the base for prorating that note's
    /// discount.
    /// </summary>
    private decimal GetTotalDevolucao(int numOrd)
    {
        string sql = $@"
            SELECT SUM(IFE.PrecoTotal) AS TotalMercadoria 
            FROM ITNFENTCAD IFE
            JOIN NFENTRACAD NFE ON IFE.NUMORD = NFE.NUMORD
            WHERE NFE.NUMORD = {numOrd}";
            
        var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
            .Select(row => GetDecimalValue(row, "TotalMercadoria"))
            .FirstOrDefault();

        return resultado;
    }

    /// <summary>
    /// Order base for cancellations, ValPed - FreteOrc + Desconto read from the header; 0 when the
    /// order is not found.
    /// </summary>
    private decimal GetTotalCancelamento(int numPed)
    {
        string sql = $@"
            SELECT (PE.VALPED - PE.FRETEORC + PE.DESCONTO) AS TotalBase
            FROM PEDICLICAD PE
            WHERE PE.NUMPED = {numPed}";
            
        var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
            .Select(row => GetDecimalValue(row, "TotalBase"))
            .FirstOrDefault();

        return resultado;
    }

    /// <summary>
    /// Follows the returned item back to the ItNfSaiCad item (NumOrdDev, ItemDev) and then to its
    /// sale item complement. The first Encomenda found decides, and no match counts as not
    /// encomenda. Single quotes in ItemDev are doubled before it is placed in the string literal.
    /// </summary>
    private bool VerificarEncomendaDevolucao(DevolucaoDto devolucao)
    {
        string sql = $@"
            SELECT Encomenda 
            FROM ItemCliComplemento
            WHERE rItem IN (
                SELECT ItemPedido 
                FROM ItNfSaiCad 
                WHERE NumOrd = {devolucao.NumOrdDev} AND Item = '{devolucao.ItemDev?.Replace("'", "''")}'
            )";
            
        var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
            .Select(row => GetIntValue(row, "Encomenda"))
            .FirstOrDefault();

        return resultado > 0;
    }

    /// <summary>
    /// Rate in percent, used by all three passes. A missing seller or an unknown TipoComi gives 0.
    /// Type "P" reads the product's encomenda or regular rate and returns 0 when the product has no
    /// row.
    /// </summary>
    private decimal ObterPercentualComissao(VendedorDto vendedor, string codPro, bool encomenda)
    {
        if (vendedor == null)
            return 0;

        switch (vendedor.TipoComi)
        {
            case "P": //por produto
                string sql;
                if (encomenda)
                {
                    sql = "\r\n                        SELECT PercComissaoEncomenda \r\n                        FROM ComplementoProduto \r\n                        WHERE CodPro = '" + codPro?.Replace("'", "''") + "'";
                    return ExecutarSQL.DictAsObject(sql, dbContext)
                        .Select(row => GetDecimalValue(row, "PercComissaoEncomenda"))
                        .FirstOrDefault();
                }
                else
                {
                    sql = "\r\n                        SELECT ComisVenda \r\n                        FROM ProdutoCad \r\n                        WHERE CodPro = '" + codPro?.Replace("'", "''") + "'";
                    return ExecutarSQL.DictAsObject(sql, dbContext)
                        .Select(row => GetDecimalValue(row, "ComisVenda"))
                        .FirstOrDefault();
                }

            case "I": //individual
                return vendedor.PercComInd;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns the first seller with the given code, or null when none matches; single quotes in
    /// the code are doubled.
    /// </summary>
    private VendedorDto ObterVendedor(string codVend)
    {
        string sql = "\r\n            SELECT CodVend, Nome, TipoComi, PercComInd \r\n            FROM VendedoCad \r\n            WHERE CodVend = '" + codVend?.Replace("'", "''") + "'";
            
        return ExecutarSQL.ReadAsObject<VendedorDto>(sql, dbContext).FirstOrDefault();
    }
    #endregion
    
    #region Funções auxiliares

    /// <summary>
    /// A missing column or null value reads as 0, which is how a NULL SUM or an absent lookup turns
    /// into a zero total or rate.
    /// </summary>
    private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
            
        return Convert.ToDecimal(row[key]);
    }

    /// <summary>
    /// Same rule for integers, used for the Encomenda flag.
    /// </summary>
    private static int GetIntValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
            
        return Convert.ToInt32(row[key]);
    }

    #endregion
}
