/*
 * Loads a report of orders in a date range: the detail rows go into parallel series columns,
 * header parameters are filled as text, and two per-date summary lists are built. _Carregar holds
 * all the work. It runs one detail query and one grouped query through ExecutarSQL.Dict, which
 * returns rows as dictionaries keyed by column name. The DataInicial and DataFinal filters are
 * written straight into both SQL texts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Logging;

namespace Enterprise.Datasets;

/// <summary>
/// One summary row: the date as dd/MM/yyyy text, a count of orders and a summed value.
/// </summary>
public class ResumoPedidosLiberados
{
    public string Data { get; set; }
    public int Pedidos { get; set; }
    public decimal Valor { get; set; }
}

[Relatorio("R0004")]
public class PedidoLiberadoDataSet : Datasets.Lib.Dataset<PedidoLiberadoDataSet>
{
    #region Filtros
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    #endregion
    /// <summary>
    /// The series start empty so that each Adicionar call in _Carregar can append one value to
    /// every column.
    /// </summary>
    public PedidoLiberadoDataSet
        (
            EnterpriseDBContext dbContext = null,
            DateTime? dataInicial = null,
            DateTime? dataFinal = null
        ) : base(dbContext, null, null)
    {
        DataInicial = dataInicial;
        DataFinal = dataFinal;
        this.dbContext = dbContext;
        CodigoMenuAcesso = "";
        Vendedor = new Lib.Series<string>();
        NumeroPedido = new Lib.Series<int>();
        NumeroNota = new Lib.Series<string>();
        NumeroItem = new Lib.Series<int>();
    }

    private Log log = new Log(nameof(PedidoLiberadoDataSet));

    /// <summary>
    /// Each series gets one value per row through Adicionar, whose dictionary keys in _Carregar
    /// match these property names.
    /// </summary>
    [EhSeries]
    public Series<string> Vendedor { get; set; }

    [EhSeries]
    public Series<int> NumeroPedido { get; set; }

    [EhSeries]
    public Series<string> NumeroNota { get; set; }

    [EhSeries]
    public Series<int> NumeroItem { get; set; }

    /// <summary>
    /// Parameters are set only inside _Carregar, so they stay null or zero until it runs.
    /// </summary>
    [Parametro]
    public string nomeCliente { get; set; }

    [Parametro]
    public string periodo { get; set; }

    [Parametro] 
    public string mensagem { get; set; }

    [Parametro]
    public int totalPedidos { get; set; }

    [SubDataset(Nome = "PrimeiroResumo")]
    public List<Enterprise.Datasets.ResumoPedidosLiberados> Resumo1 { get; set; }

    [SubDataset(Nome = "SegundoResumo")]
    public List<Enterprise.Datasets.ResumoPedidosLiberados> Resumo2 { get; set; }

    public string CasoDeUsoObterNomeCliente()
    {
        return "Cliente Teste";
    }

    public string CasoDeUsoObterMensagemAdministrativa()
    {
        return "Verificar se o pedido continua liberado antes de faturar.";
    }
    
    /// <summary>
    /// Order matters: parameters are set first, then the detail rows and totalPedidos, then both
    /// summaries are rebuilt from fresh lists.
    /// </summary>
    public override ResultadoOperacao<PedidoLiberadoDataSet> _Carregar()
    {
        // Preenchendo os parâmetros
        periodo = $"Período: {DataInicial:dd/MM/yyyy} a {DataFinal:dd/MM/yyyy}";
        mensagem = CasoDeUsoObterMensagemAdministrativa();
        nomeCliente = CasoDeUsoObterNomeCliente();

        // Obtendo o dataset
        var comando = $@"
                Select distinct TOP 20 p.numped, p.valped, i.item, v.Nome Vendedor, nf.NumNota, nf.Serie, nf.DtEmis,
                fp.Nome FormadePagar, 0 DescMax, c.Nome Cliente,
                i.LibQuant, L1.RTIPOLIBERACAO, L1.CODSEN

                from PediClicad p
                join FormadePagar_V fp on fp.OID = p.rFormadePagar
                join Itemclicad i on i.numped = p.numped
                join Vendedocad v on v.CodVend = p.CodVend
                left join NFSaidacad nf on nf.NumPed = p.NumPed
                left join Clientecad c on c.OID = p.CodClie
                left join ControleLiberacao L1 ON L1.RNUMPED = p.NumPed AND L1.RITEM = 7 AND (L1.RTIPOLIBERACAO = 36420 or L1.RTIPOLIBERACAO = 36566)
                Where p.DtPedido >= '{DataInicial:yyyy-MM-dd}' and p.DtPedido <= '{DataFinal:yyyy-MM-dd}'
            ";

        // totalPedidos counts returned rows, capped at 20 by TOP. The joins give one row per item
        // and note, not one per order.
        var result = ExecutarSQL.Dict(comando, dbContext);
        totalPedidos = result.Count;
            
        foreach (var cursor in result)
        {
            // A null Vendedor or NumNota stays null through the ?. guard. A non-integer numped or
            // item makes int.Parse throw, which ends the load.
            Adicionar(valores: new Dictionary<string, object>
            {
                { "Vendedor", cursor["Vendedor"]?.Trim()},
                { "NumeroPedido", int.Parse(cursor["numped"])},
                { "NumeroNota", cursor["NumNota"]?.Trim()},
                { "NumeroItem", int.Parse(cursor["item"])},
            });
        }

        // Inicializando as listas
        Resumo1 = new List<ResumoPedidosLiberados>();
        Resumo2 = new List<ResumoPedidosLiberados>();

        // Returns at most five groups, one per distinct stored DtPedido value, each with a count
        // and a sum of valped.
        comando = $@"select TOP 5 convert(date, p.DtPedido) as dataPedido, count(p.numped) as Liberados, sum(p.valped) as ValorTotal
                from PediClicad p
                Where p.DtPedido >= '{DataInicial:yyyy-MM-dd}' and p.DtPedido <= '{DataFinal:yyyy-MM-dd}'
                group by (p.DtPedido);";
            
        result = ExecutarSQL.Dict(comando, dbContext);
            
        foreach (var cursor in result)
        {
            // Preenchendo o primeiro resumo
            Resumo1.Add(new ResumoPedidosLiberados()
            {
                Data = $"{Convert.ToDateTime(cursor["dataPedido"]):dd/MM/yyyy}",
                Pedidos = int.Parse(cursor["Liberados"]),
                Valor = decimal.Parse(cursor["ValorTotal"]),
            });

            // Preenchendo o segundo resumo
            Resumo2.Add(new ResumoPedidosLiberados()
            {
                Data = $"{Convert.ToDateTime(cursor["dataPedido"]):dd/MM/yyyy}",
                Pedidos = int.Parse(cursor["Liberados"]) * 2,
                Valor = decimal.Parse(cursor["ValorTotal"]) * 2,
            });
        }

        return ResultadoOperacao<PedidoLiberadoDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Validation always passes and reports no error.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        erroSistema = null;
        return true;
    }

    /// <summary>
    /// The filter and parameter hooks do nothing. The filters come from the constructor, and the
    /// parameters are filled in _Carregar.
    /// </summary>
    protected override void _InicializaFiltros()
    {

    }

    protected override void _InicializaParametros()
    {

    }

}
