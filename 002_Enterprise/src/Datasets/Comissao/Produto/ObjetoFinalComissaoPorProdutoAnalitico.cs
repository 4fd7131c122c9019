/*
 * Holds one analytic commission row per seller, with settable sale, cancellation and return
 * amounts and their commissions. Net value and net commission are derived on each read rather than
 * stored. Internal order, invoice and sale-channel fields exist only to feed the display strings
 * Pedido_Devolucao and OrigemVenda.
 */
namespace Enterprise.Datasets.Comissao.Produto;

public record ObjetoFinalComissaoPorProdutoAnalitico
{
    public string? CodigoVendedor { get; set; }
    public string? NomeVendedor { get; set; }
    
    public string Pedido_Devolucao
    {
        get
        {
            // An order number of 7 or less falls back to NumNota when NumOrd is positive,
            // otherwise to a fixed label; e.g. NumPed 5 with NumOrd 0 yields "Venda sem pedido".
            if (NumPed <= 7) 
                return NumOrd <= 0 ? "Venda sem pedido" : NumNota;
            return NumPed.ToString();
        }
    }

    public DateTime Data { get; set; }

    public string OrigemVenda
    {
        get
        {
            // A null VendaAssistida yields an empty string.
            if (!VendaAssistida.HasValue)
                return "";
            return VendaAssistida.Value ? "E-commerce" : "Loja Física";            
        }                
    }

    public string? CodigoFilial { get; set; }
    
    public decimal ValorVenda { get; set; }
    public decimal ComissaoVenda { get; set; }
    
    public decimal ValorCancelamento { get; set; }
    public decimal ComissaoCancelamento { get; set; }

    public decimal ValorDevolucao { get; set; }
    public decimal ComissaoDevolucao { get; set; }

    /// <summary>
    /// Net equals sale minus return minus cancellation, e.g. 100 - 20 - 10 = 70.
    /// </summary>
    public decimal ValorLiquidoVenda => ValorVenda - ValorDevolucao - ValorCancelamento;
    public decimal ComissaoLiquidoVenda => ComissaoVenda - ComissaoDevolucao - ComissaoCancelamento;

    internal int NumPed { get; set; }
    internal string? NumNota { get; set; }
    internal int NumOrd { get; set; }
    internal bool? VendaAssistida { get; set; }
}
