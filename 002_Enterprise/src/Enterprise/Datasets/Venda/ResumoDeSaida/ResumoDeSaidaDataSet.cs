/*
 * Builds a sales summary report from outgoing invoice rows. _InicializaFiltros wraps the incoming
 * filter object into typed filters. _InicializaParametros then reads those filters to produce the
 * report's display labels, and fills an empty branch filter with the user's default branch, so it
 * depends on the filters already existing. _Carregar loads the rows and removes freight unless the
 * flag asks to keep it. It then turns the rows into ArquivoTemporario lines and runs returns,
 * cancellations, de-duplication, rounding, optional markup recalculation, ordering and totals in a
 * fixed sequence on one shared list. ObterWhereNotasFiscais builds the SQL WHERE clause for the
 * invoice query from the same filters.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Filial;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
{
    /// <summary>
    /// Typed filters built in _InicializaFiltros. The single-value string filters are compared
    /// elsewhere in this class against "S", or against "A" and "V" for ordering.
    /// </summary>
    public FiltroIn<String[]> Filiais { get; set; }
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
    public FiltroIn<Int32[]> Clientes { get; set; }
    public FiltroIn<String[]> Tpos { get; set; }
    public Filtro<String> NotasIntegradasComFaturamento { get; set; }
    public Filtro<String> NotasFiscaisDeVenda { get; set; }
    public Filtro<String> ConsiderarFreteNoValorDaVenda { get; set; }
    public Filtro<String> UtilizaCustoDaUltimaPesquisa { get; set; }
    public Filtro<String> ExcluirNotaDeServico { get; set; }
    public Filtro<String> ConsiderarValorDeIpi { get; set; }
    public Filtro<String> ConsiderarValorDeSt { get; set; }
    public Filtro<String> DeduzirCancelamentoNaVendaLiquida { get; set; }
    public Filtro<String> AnaliticoOuSintetico { get; set; }
    public Filtro<String> OrdemAlfabeticaOuValorLiquido { get; set; }
    public Filtro<String> GerarPlanilhaExcel { get; set; }
    public FiltroIn<String[]> Vendedores { get; set; }
    public Filtro<String> AcrescentarClienteDaNfPedido { get; set; }
    
    /// <summary>
    /// Report labels, mostly set in _InicializaParametros. The two total decimals are overwritten
    /// by CalcularTotais at the end of _Carregar.
    /// </summary>
    [Parametro] public String Sistema { get; set; }
    [Parametro] public String Caminho { get; set; }
    [Parametro] public String ParametroFilialSelecionada { get; set; }
    [Parametro] public String ParametroDataInicialInformada { get; set; }
    [Parametro] public String ParametroDataFinalInformada { get; set; }
    [Parametro] public String ParametroClienteSelecionado { get; set; }
    [Parametro] public String ParametroTpoSelecionado { get; set; }
    [Parametro] public String ParametroNotasIntegradasComFaturamento { get; set; }
    [Parametro] public String ParametroNotasFiscaisDeVendas { get; set; }
    [Parametro] public String ParametroConsiderarFreteNoValorDaVenda { get; set; }
    [Parametro] public String ParametroUtilizaCustoDaUltimaPesquisa { get; set; }
    [Parametro] public String ParametroExcluirNotaDeServico { get; set; }
    [Parametro] public String ParametroConsiderarValorDeIpi { get; set; }
    [Parametro] public String ParametroConsiderarValorDeSt { get; set; }
    [Parametro] public String ParametroDeduzirCancelamentoNaVendaLiquida { get; set; }
    [Parametro] public String ParametroAcrescentarClienteDaNfPedido { get; set; }
    [Parametro] public String ParametroVendedorSelecionado { get; set; }
    [Parametro] public String ParametroListaFilial { get; set; }
    [Parametro] public String ParametroListaCliente { get; set; }
    [Parametro] public String ParametroListaTpo { get; set; }
    [Parametro] public String ParametroListaVendedor { get; set; }
    [Parametro] public String CodigoFilialPadraoUsuario { get; set; }
    [Parametro] public String ParametroOrdemAlfabeticaOuValorLiquido { get; set; }
    [Parametro] public Decimal TotalMarkupCalculado { get; set; }
    [Parametro] public Decimal TotalMargemBrutaCalculada { get; set; }
    
    const String MARCADOR_LISTA_IN = "{LISTA_IN}";
    const Int32 TAMANHO_LOTE_LISTA_IN = 1000;

    readonly List<int> numerosOrdemDevolucao = new();

    public ResumoDeSaidaDataSet(EnterpriseDBContext dbContext, Object filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "1";
    }

    /// <summary>
    /// Accepts every filter combination: no error is ever produced and the result is always true.
    /// </summary>
    protected override Boolean _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        erroSistema = null;
        return true;
    }

    protected override void _InicializaFiltros()
    {
        // A direct cast, so any other filter type throws InvalidCastException here instead of
        // yielding null.
        var filtros = (FiltrosResumoDeSaida)Filtros;

        Filiais = new FiltroIn<String[]>(filtros.ListaCodigoFilial, dbContext);
        DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
        DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
        Clientes = new FiltroIn<Int32[]>(filtros.ListaOidCliente, dbContext);
        Tpos = new FiltroIn<String[]>(filtros.ListaHierarquiaNumeroTPO, dbContext);
        // Each flag filter pairs the condition from the input object with its value.
        NotasIntegradasComFaturamento = new Filtro<String>(filtros.CondicaoNotasIntegradasComFaturamento, filtros.NotasIntegradasComFaturamento);
        NotasFiscaisDeVenda = new Filtro<String>(filtros.CondicaoNotasFiscaisDeVenda, filtros.NotasFiscaisDeVenda);
        ConsiderarFreteNoValorDaVenda = new Filtro<String>(filtros.CondicaoConsiderarFreteNoValorDaVenda, filtros.ConsiderarFreteNoValorDaVenda);
        UtilizaCustoDaUltimaPesquisa = new Filtro<String>(filtros.CondicaoUtilizaCustoDaUltimaPesquisa, filtros.UtilizaCustoDaUltimaPesquisa);
        ExcluirNotaDeServico = new Filtro<String>(filtros.CondicaoExcluirNotaDeServico, filtros.ExcluirNotaDeServico);
        ConsiderarValorDeIpi = new Filtro<String>(filtros.CondicaoConsiderarValorDeIpi, filtros.ConsiderarValorDeIpi);
        ConsiderarValorDeSt = new Filtro<String>(filtros.CondicaoConsiderarValorDeSt, filtros.ConsiderarValorDeSt);
        DeduzirCancelamentoNaVendaLiquida = new Filtro<String>(filtros.CondicaoDeduzirCancelamentoNaVendaLiquida, filtros.DeduzirCancelamentoNaVendaLiquida);
        AnaliticoOuSintetico = new Filtro<String>(filtros.CondicaoAnaliticoOuSintetico, filtros.AnaliticoOuSintetico);
        OrdemAlfabeticaOuValorLiquido = new Filtro<String>(filtros.CondicaoOrdemAlfabeticaOuValorLiquido, filtros.OrdemAlfabeticaOuValorLiquido);
        GerarPlanilhaExcel = new Filtro<String>(filtros.CondicaoGerarPlanilhaExcel, filtros.GerarPlanilhaExcel);
        Vendedores = new FiltroIn<String[]>(filtros.ListaCodigoVendedor, dbContext);
        AcrescentarClienteDaNfPedido = new Filtro<String>(filtros.CondicaoAcrescentarClienteDaNfPedido, filtros.AcrescentarClienteDaNfPedido);
    }

    protected override void _InicializaParametros()
    {
        CodigoFilialPadraoUsuario = ObterFilialPadrao(dbContext);
        // When no branch is chosen, the label holds the default branch code itself, not "Não" as
        // the other selection labels do.
        ParametroFilialSelecionada = Filiais.FiltroPreenchido() ? "Sim" : CodigoFilialPadraoUsuario;
        // Falls back to the user's default branch, so later code reading Filiais.Valor, including
        // the branch names label, sees at least one branch.
        Filiais.Valor = FiltroDefinido(Filiais) ? Filiais.Valor : new[] { CodigoFilialPadraoUsuario };
        
        // The two bounds are shown independently, and an unset side is printed as the __/__/____
        // placeholder. The combined text goes into ParametroDataInicialInformada in every case.
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            ParametroDataInicialInformada = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParametroDataInicialInformada = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParametroDataInicialInformada = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParametroDataInicialInformada = "__/__/____ até __/__/____";
        }
        
        // Reset to zero because CalcularTotais only runs when rows exist. With no rows, the report
        // still shows 0.
        TotalMarkupCalculado = 0m;
        TotalMargemBrutaCalculada = 0m;
        ParametroClienteSelecionado = Clientes.FiltroPreenchido() ? "Sim" : "Não";
        ParametroTpoSelecionado = Tpos.FiltroPreenchido() ? "Sim" : "Não";
        ParametroVendedorSelecionado = Vendedores.FiltroPreenchido() ? "Sim" : "Não";
        // Each flag label is "Sim" only when the filter is filled and its value is exactly "S".
        // The comparison is case-sensitive, so "s" or any other value gives "Não".
        ParametroNotasIntegradasComFaturamento = NotasIntegradasComFaturamento.FiltroPreenchido() && NotasIntegradasComFaturamento.Valor == "S" ? "Sim" : "Não";
        ParametroNotasFiscaisDeVendas = NotasFiscaisDeVenda.FiltroPreenchido() && NotasFiscaisDeVenda.Valor == "S" ? "Sim" : "Não";
        ParametroConsiderarFreteNoValorDaVenda = ConsiderarFreteNoValorDaVenda.FiltroPreenchido() && ConsiderarFreteNoValorDaVenda.Valor == "S" ? "Sim" : "Não";
        ParametroUtilizaCustoDaUltimaPesquisa = UtilizaCustoDaUltimaPesquisa.FiltroPreenchido() && UtilizaCustoDaUltimaPesquisa.Valor == "S" ? "Sim" : "Não";
        ParametroExcluirNotaDeServico = ExcluirNotaDeServico.FiltroPreenchido() && ExcluirNotaDeServico.Valor == "S" ? "Sim" : "Não";
        ParametroConsiderarValorDeIpi = ConsiderarValorDeIpi.FiltroPreenchido() && ConsiderarValorDeIpi.Valor == "S" ? "Sim" : "Não";
        ParametroConsiderarValorDeSt = ConsiderarValorDeSt.FiltroPreenchido() && ConsiderarValorDeSt.Valor == "S" ? "Sim" : "Não";
        ParametroDeduzirCancelamentoNaVendaLiquida = DeduzirCancelamentoNaVendaLiquida.FiltroPreenchido() && DeduzirCancelamentoNaVendaLiquida.Valor == "S" ? "Sim" : "Não";
        ParametroAcrescentarClienteDaNfPedido = AcrescentarClienteDaNfPedido.FiltroPreenchido() && AcrescentarClienteDaNfPedido.Valor == "S" ? "Sim" : "Não";
        ParametroListaFilial = MontarListaFiltro.NomesFiliais(dbContext, Filiais, true);
        ParametroListaCliente = MontarListaFiltro.NomesClientes(dbContext, Clientes);
        ParametroListaTpo = MontarListaFiltro.NomesTpOsPorHierarquiaNumero(dbContext, Tpos);
        ParametroListaVendedor = MontarListaFiltro.NomesVendedores(dbContext, Vendedores);
        // Without an ordering choice the label defaults to "Alfabética".
        ParametroOrdemAlfabeticaOuValorLiquido = OrdemAlfabeticaOuValorLiquido.FiltroPreenchido()
            ? GetOrdemAfabeticaValorLiquidoOuCodigoVendedor(OrdemAlfabeticaOuValorLiquido.Valor)
            : "Alfabética";
    }

    public override ResultadoOperacao<ResumoDeSaidaDataSet> _Carregar()
    {
        // Stays null when no rows are loaded, so Dados ends up null rather than an empty list.
        List<ArquivoTemporario> resultadoFinal = null;

        var resultadoVendaSaida = ObterDadosResumoSaida();
        
        resultadoVendaSaida = ConsiderarFreteVenda(resultadoVendaSaida);
        
        // Computed before the row check, so it runs even when there are no rows.
        var diferencial = CalcularDiferencial();

        if (resultadoVendaSaida.Any())
        {
            // The steps below mutate one shared list and their order matters. Returns and
            // cancellations must be filled before RemoverDuplicados, because its key includes
            // those values. Rounding to two decimals comes after de-duplication, which compares
            // the unrounded values at four decimals.
            var listaArquivoTemporario = ProcessarDados(resultadoVendaSaida, diferencial);

            GravarDevolucoes(diferencial, listaArquivoTemporario);

            CalcularCustoDevolucao(listaArquivoTemporario);
            
            CalcularCancelamentos(listaArquivoTemporario);

            RemoverDuplicados(listaArquivoTemporario);
            
            ArredondarCustoECancelamento(listaArquivoTemporario);
            
            // Markup and margin are recomputed per row only in synthetic mode ("S"). They use cost
            // and cancellation values already rounded by the previous step.
            if (AnaliticoOuSintetico.Valor == "S")
            {
                RecalcularMarkupSintetico(listaArquivoTemporario);
            }
            
            // Totals are sums, so the ordering chosen here does not change them.
            resultadoFinal = OrdenarResultados(listaArquivoTemporario);

            CalcularTotais(resultadoFinal);
        }

        Dados = resultadoFinal;

        return ResultadoOperacao<ResumoDeSaidaDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Totals always subtract returns and cancellations, whatever DeduzirCancelamentoNaVendaLiquida
    /// says. Example: contábil 1000, devolução 100, cancelado 0 and custo 600 give a net of 900, a
    /// markup of (900/600 - 1)*100 = 50.00 and a margin of (600/900 - 1)*-100 = 33.33.
    /// </summary>
    private void CalcularTotais(List<ArquivoTemporario> dados)
    {
        var valorContabil = dados.Sum(x => x.ValorContabil);
        var valorCusto = dados.Sum(CustoParaMarkup);
        var dev = dados.Sum(x => x.Devolucao);
        var vlCancelado = dados.Sum(x => x.ValorCancelado);
        var validaMarkup = valorContabil - dev - vlCancelado;

        // A zero divisor yields 0 instead of a DivideByZeroException.
        TotalMarkupCalculado = valorCusto == 0 ? 0 : Math.Round((validaMarkup / valorCusto - 1) * 100, 2);
        TotalMargemBrutaCalculada = validaMarkup == 0 ? 0 : Math.Round((valorCusto / validaMarkup - 1) * -100, 2);
    }

    /// <summary>
    /// Groups on every listed field, with decimal fields rounded to four places, and keeps the
    /// first row of each group in its original order. Rows differing only beyond the fourth decimal
    /// therefore collapse into one. The list is cleared and refilled in place, so the caller's
    /// reference sees the result.
    /// </summary>
    private void RemoverDuplicados(List<ArquivoTemporario> listaArquivoTemporario)
    {
        var resultado = listaArquivoTemporario.GroupBy(x => new
            {
                x.Codigo,
                x.Descricao,
                x.NomeCliente,
                ROUND_ValorContabil3 = Math.Round(x.ValorContabil, 4),
                ROUND_ValorEntrada3 = Math.Round(x.ValorEntrada, 4),
                ROUND_ValorDesconto5 = Math.Round(x.ValorDesconto, 4),
                ROUND_ValorComissao6 = Math.Round(x.ValorComissao, 4),
                ROUND_ValorDescontoAC7 = Math.Round(x.ValorDescontoAC, 4),
                ROUND_Devolucao8 = Math.Round(x.Devolucao, 4),
                x.AreaVenda,
                x.CodigoGerente,
                ROUND_ComissaoDev12 = Math.Round(x.ComissaoDev, 4),
                x.CodigoCliente,
                x.NumeroNota,
                x.Serie,
                x.NumeroPedido,
                x.NumeroOrdem,
                ROUND_ValorCusto = Math.Round(x.ValorCusto, 4),
                ROUND_Markup = Math.Round(x.Markup, 4),
                ROUND_ValorPrecoVendido = Math.Round(x.ValorPrecoVendido, 4),
                ROUND_ValorMargemBruta = Math.Round(x.ValorMargemBruta, 4),
                ROUND_ValorCancelado = Math.Round(x.ValorCancelado, 4), 
                ROUND_CustoEstornadoCancelamento = Math.Round(x.CustoEstornadoCancelamento, 4),
                ROUND_ChaveValores = Math.Round(x.ChaveValores, 4)
            })
            .Select(g => g.First())
            .ToList();

        listaArquivoTemporario.Clear();
        listaArquivoTemporario.AddRange(resultado);
    }

    private static void ArredondarCustoECancelamento(List<ArquivoTemporario> listaArquivoTemporario)
    {
        foreach (var resultado in listaArquivoTemporario)
        {
            // AwayFromZero rounds 2.345 to 2.35, where the default banker's rounding would give
            // 2.34.
            resultado.ValorCusto = Math.Round(resultado.ValorCusto, 2, MidpointRounding.AwayFromZero);
            resultado.ValorCancelado = Math.Round(resultado.ValorCancelado, 2, MidpointRounding.AwayFromZero);
            resultado.CustoEstornadoCancelamento = Math.Round(resultado.CustoEstornadoCancelamento, 2, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// Despite their names, numerador holds the row's markup and denominador holds its gross
    /// margin. Only the markup is rounded to two decimals.
    /// </summary>
    private void RecalcularMarkupSintetico(List<ArquivoTemporario> listaArquivoTemporario)
    {
        foreach (var resultado in listaArquivoTemporario)
        {
            decimal numerador, denominador;
            // With deduction, cancellations reduce the sale price first. Example: price 1000,
            // cancelado 200 and cost 400 give a markup of (800/400 - 1)*100 = 100 and a margin of
            // (400/800 - 1)*-100 = 50. A zero price, cost or net value gives 0 for the margin.
            if (DeduzirCancelamentoNaVendaLiquida.Valor == "S")
            {
                numerador = CustoParaMarkup(resultado) == 0
                    ? 0
                    : Math.Round(((resultado.ValorPrecoVendido + resultado.ValorCancelado * -1) /
                                  CustoParaMarkup(resultado) - 1) * 100, 2);
                decimal validaPercentualMargem = resultado.ValorPrecoVendido - resultado.ValorCancelado;
                denominador = resultado.ValorPrecoVendido == 0 ||
                              CustoParaMarkup(resultado) == 0 ||
                              validaPercentualMargem == 0
                    ? 0
                    : (CustoParaMarkup(resultado) / validaPercentualMargem - 1) * -100;
            }
            else
            {
                numerador = CustoParaMarkup(resultado) == 0
                    ? 0
                    : Math.Round((resultado.ValorPrecoVendido / CustoParaMarkup(resultado) - 1) * 100, 2);
                decimal validaPercentualMargem = resultado.ValorPrecoVendido;
                denominador = resultado.ValorPrecoVendido == 0 ||
                              CustoParaMarkup(resultado) == 0 ||
                              validaPercentualMargem == 0
                    ? 0
                    : (CustoParaMarkup(resultado) / validaPercentualMargem - 1) * -100;
            }

            resultado.Markup = numerador;
            resultado.ValorMargemBruta = denominador;
        }
    }

    private List<ArquivoTemporario> OrdenarResultados(List<ArquivoTemporario> resultadoFinal)
    {
        // The alphabetical key concatenates description, code and the two numbers left-padded to
        // 20 digits. Padding makes the string order of non-negative numbers follow their numeric
        // order.
        if (OrdemAlfabeticaOuValorLiquido.Valor == "A")
        {
            return resultadoFinal
                .OrderBy(item => item.Descricao.Trim() +
                                 item.Codigo.Trim() +
                                 item.NumeroOrdem.ToString().PadLeft(20, '0') +
                                 item.NumeroPedido.ToString().PadLeft(20, '0'))
                .ToList();
        }

        // Descending by net value, always subtracting cancellations regardless of the deduction
        // flag.
        if (OrdemAlfabeticaOuValorLiquido.Valor == "V")
        {
            return resultadoFinal
                .OrderByDescending(item => (item.ValorContabil - item.Devolucao - item.ValorCancelado))
                .ToList();
        }

        // Any other value sorts by code, then ascending net value. Here cancellations are
        // subtracted only when DeduzirCancelamentoNaVendaLiquida is "S".
        return resultadoFinal
            .OrderBy(p => p.Codigo)
            .ThenBy(p => p.ValorContabil - p.Devolucao -
                (DeduzirCancelamentoNaVendaLiquida.Valor == "S" ? p.ValorCancelado : 0))
            .ToList();
    }

    /// <summary>
    /// Three steps in sequence, each taking the current row list and returning the list the next
    /// step works on.
    /// </summary>
    private List<ObjetoNfSai> ObterDadosResumoSaida()
    {
        var resultadoVendaSaida = ConstruirSqlNotaFiscalSaida();

        resultadoVendaSaida = FiltrarSomenteNotaVendas(resultadoVendaSaida, dbContext);

        resultadoVendaSaida = AdicionarVendas(resultadoVendaSaida, ObterWherePedidos(), dbContext);

        return resultadoVendaSaida;
    }
    
    private List<ObjetoNfSai> ConsiderarFreteVenda(List<ObjetoNfSai> notaFiscalSaida)
    {
        // Any value other than "S", including an unset filter, removes freight. Example: ValContab
        // 110 with ValFrete 10 becomes 100 with freight 0. Rows are changed in place, and the same
        // list is returned.
        if (ConsiderarFreteNoValorDaVenda.Valor != "S")
        {
            foreach (var item in notaFiscalSaida)
            {
                item.ValContab -= item.ValFrete;
                item.ValFrete = 0;
            }
        }

        return notaFiscalSaida;
    }

    private String ObterWhereNotasFiscais()
    {
        // Oids of the branches the user is authorised for. They are used below to restrict FL.OID
        // alongside the chosen branches.
        var usuarioPossuiFilial = new ListarFiliaisAutorizadasPorUsuario()
            .Executar(ParametrosImutaveis.OidUsuario, dbContext, 0)
            .Resultado.Filiais.Select(p => p.Oid)
            .ToArray();

        // The using declaration disposes the filter when the method returns, after its SQL text
        // has already been taken.
        using var filialUsuario = new FiltroIn<Int32[]>(usuarioPossuiFilial, dbContext);

        var list = new List<String>();

        // Every path adds the base conditions first. The integrated-only mode adds NF.FAT and
        // NF.FLAGEMIT to them. As a result, the list is never empty and the result always starts
        // with WHERE.
        if (!SomenteIntegradasComFaturamento())
        {
            list.AddRange(new[]
            {
                "NF.ATUALIZ = 1",
                "NF.DTCANCEL IS NULL"
            });
        }
        else
        {
            list.AddRange(new[]
            {
                "NF.FAT = 1",
                "NF.ATUALIZ = 1",
                "NF.FLAGEMIT = 1",
                "NF.DTCANCEL IS NULL"
            });
        }

        // The authorised-branch restriction is added only together with an explicit branch filter.
        if (FiltroDefinido(Filiais))
        {
            list.Add(Filiais.ToSqlWhere("NF.FILIAL"));
            list.Add(filialUsuario.ToSqlWhere("FL.OID"));
        }

        if (FiltroDefinido(DataInicial))
        {
            // Each date bound matches rows whose emission date or cancellation date satisfies it.
            // Each bound is applied separately to both columns, so the two bounds may be met by
            // different columns.
            list.Add($"({DataInicial.ToSqlWhere("NF.DTEMIS")} OR {DataInicial.ToSqlWhere("NF.DTCANCEL")})");
        }

        if (FiltroDefinido(DataFinal))
        {
            list.Add($"({DataFinal.ToSqlWhere("NF.DTEMIS")} OR {DataFinal.ToSqlWhere("NF.DTCANCEL")})");
        }

        if (FiltroDefinido(Clientes))
        {
            list.Add(Clientes.ToSqlWhere("NF.CODCLIE"));
        }

        if (FiltroDefinido(Vendedores))
        {
            list.Add(Vendedores.ToSqlWhere("NF.CODVEND"));
        }

        if (FiltroDefinido(Tpos))
        {
            list.Add(Tpos.ToSqlWhere("NF.TPO"));
        }

        if (NotasFiscaisDeVenda.FiltroPreenchido() && NotasFiscaisDeVenda.Valor == "S")
        {
            // Restricts rows to TPO codes starting with "2".
            list.Add("NF.TPO LIKE '2%'");
        }

        // Looked up by ParametrosImutaveis.OidFilial, not by the selected branches. Single quotes
        // in the value are doubled so it stays inside the SQL string literal.
        var tpoVarejo = ParametroOrcamentoTpoVarejo(dbContext, ParametrosImutaveis.OidFilial);

        if (!String.IsNullOrEmpty(tpoVarejo))
        {
            list.Add($"NF.TPO <> '{tpoVarejo.Replace("'", "''")}'");
        }

        return list.Any()
            ? $"WHERE {String.Join(" AND ", list)}"
            : String.Empty;
    }
}
