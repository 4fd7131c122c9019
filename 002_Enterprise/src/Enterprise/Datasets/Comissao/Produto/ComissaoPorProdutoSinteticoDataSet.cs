/*
 * Builds a summary commission-by-product report. Rows loaded through the base class are grouped
 * per seller, branch and sale origin, and their sale, cancellation and return values and
 * commissions are summed. The grouped rows are then sorted by the chosen order and stored in
 * Dados. Net figures are computed on read from the summed fields. A second record shape holds
 * per-status rows with a commission percentage.
 */
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Comissao.Produto;

public record ObjetoFinalComissaoPorProdutoSintetico
{
    public string CodigoVendedor { get; set; }
    public string NomeVendedor { get; set; }
    public string OrigemVenda
    {
        get
        {
            // A null VendaAssistida gives an empty string, false gives "Loja Física" and true
            // gives "E-commerce".
            return
                VendaAssistida == null ? "" :
                (bool)VendaAssistida == false ? "Loja Física" :
                "E-commerce";
        }
    }
    public string CodigoFilial { get; set; }
    public decimal ValorVenda { get; set; }
    public decimal ComissaoVenda { get; set; }
    public decimal ValorCancelamento { get; set; }
    public decimal ComissaoCancelamento { get; set; }
    public decimal ValorDevolucao { get; set; }
    public decimal ComissaoDevolucao { get; set; }
    /// <summary>
    /// Subtracts returns and cancellations from sales, so 100 sold, 10 returned and 5 cancelled
    /// gives 85.
    /// </summary>
    public decimal ValorLiquidoVenda => ValorVenda - ValorDevolucao - ValorCancelamento;
    public decimal ComissaoLiquidoVenda => ComissaoVenda - ComissaoDevolucao - ComissaoCancelamento;
    /// <summary>
    /// Internal, but still used as a grouping key and to derive OrigemVenda.
    /// </summary>
    internal bool? VendaAssistida { get; set; }
}

[Relatorio("R003E")]
public class ComissaoPorProdutoSinteticoDataSet : ComissaoPorProdutoDataSetBase
{
    public ComissaoPorProdutoSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosComissaoPorProduto filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        ModeloAnalitico = false;
        ModeloPorStatus = false;
    }

    public override ResultadoOperacao<ComissaoPorProdutoDataSetBase> _Carregar()
    {
        var registrosIniciais = _CarregarDadosPorModelo<ObjetoFinalComissaoPorProdutoSintetico>();

        // VendaAssistida is part of the key, so a seller with both store and online sales in one
        // branch gets two rows, each with its own sums.
        var registros = registrosIniciais.GroupBy(x => new { x.CodigoVendedor, x.NomeVendedor, x.CodigoFilial, x.VendaAssistida }).Select(g => new ObjetoFinalComissaoPorProdutoSintetico
        {
            CodigoVendedor = g.Key.CodigoVendedor,
            NomeVendedor = g.Key.NomeVendedor,
            CodigoFilial = g.Key.CodigoFilial,
            VendaAssistida = g.Key.VendaAssistida,
            ValorVenda = g.Sum(x => x.ValorVenda),
            ComissaoVenda = g.Sum(x => x.ComissaoVenda),
            ValorCancelamento = g.Sum(x => x.ValorCancelamento),
            ComissaoCancelamento = g.Sum(x => x.ComissaoCancelamento),
            ValorDevolucao = g.Sum(x => x.ValorDevolucao),
            ComissaoDevolucao = g.Sum(x => x.ComissaoDevolucao)
        }).AsQueryable();

        // Any other value, such as 3, leaves the grouped rows unsorted.
        if (OrdemRelatorio == 1)
        {
            registros = registros.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
        }
        else if (OrdemRelatorio == 2)
        {
            // Within each seller, rows are sorted by ascending sale value before origin and
            // branch.
            registros = registros.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorVenda).ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
        }
        else if (OrdemRelatorio == 4)
        {
            // Like order 2, but sorts by ascending return value instead of sale value.
            registros = registros.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorDevolucao).ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
        }

        // Runs the query and stores the result in Dados.
        Dados = registros.ToList<ObjetoFinalComissaoPorProdutoSintetico>();

        return ResultadoOperacao<ComissaoPorProdutoDataSetBase>.Sucesso(this);
    }
}

public record ObjetoFinalComissaoPorProdutoSinteticoPorStatus
{
    public string CodigoVendedor { get; set; }
    public string NomeVendedor { get; set; }
    public string CodigoStatus { get; set; }
    public string DescricaoStatus { get; set; }
    public string OrigemVenda
    {
        get
        {
            return
            VendaAssistida == null ? "" :
            (bool)VendaAssistida == false ? "Loja Física" :
            "E-Commerce Assistida";
        }
    }
    public string CodigoFilial { get; set; }
    public decimal PercentualComissao { get; set; }
    public decimal ValorVenda { get; set; }    
    public decimal ValorCancelamento { get; set; }    
    public decimal ValorDevolucao { get; set; }
    public decimal ValorLiquidoVenda => ValorVenda - ValorDevolucao - ValorCancelamento;
    public decimal ComissaoLiquidoVenda => ComissaoVenda - ComissaoDevolucao - ComissaoCancelamento;
    /// <summary>
    /// The commission parts are internal, so only the net commission and the percentage are public.
    /// </summary>
    internal decimal ComissaoVenda { get; set; }
    internal decimal ComissaoCancelamento { get; set; }
    internal decimal ComissaoDevolucao { get; set; }
    internal bool? VendaAssistida { get; set; }
}
