/*
 * Holds one commission row per seller, status and product, carrying the commission percentage and
 * sale, cancellation and return amounts. Commission components are internal, so outside the
 * assembly only the derived net commission is visible. The sale-channel flag is turned into a
 * label on read, as in the analytic record but with a different e-commerce wording.
 */
namespace Enterprise.Datasets.Comissao.Produto;

public record ObjetoFinalComissaoPorProdutoAnaliticoPorStatus
{
    public string? CodigoVendedor { get; set; }
    public string? NomeVendedor { get; set; }
    public string? CodigoStatus { get; set; }
    public string? DescricaoStatus { get; set; }
    public string OrigemVenda
    {
        get
        {
            if (!VendaAssistida.HasValue)
                return "";
            // True maps to "E-Commerce Assistida", unlike "E-commerce" in the analytic record.
            return VendaAssistida.Value ? "E-Commerce Assistida" : "Loja Física";            
        }        
    }

    public decimal PercentualComissao { get; set; }
    
    public string? CodigoProduto { get; set; }
    public string? DescricaoProduto { get; set; }
    public string? CodigoFilial { get; set; }

    public decimal ValorVenda { get; set; }
    public decimal ValorCancelamento { get; set; }
    public decimal ValorDevolucao { get; set; }
    public decimal ValorLiquidoVenda => ValorVenda - ValorDevolucao - ValorCancelamento;
    /// <summary>
    /// Net commission is derived from the internal components, e.g. 10 - 2 - 1 = 7.
    /// </summary>
    public decimal ComissaoLiquidoVenda => ComissaoVenda - ComissaoDevolucao - ComissaoCancelamento;

    internal decimal ComissaoVenda { get; set; }
    internal decimal ComissaoCancelamento { get; set; }
    internal decimal ComissaoDevolucao { get; set; }
    internal bool? VendaAssistida { get; set; }
}
