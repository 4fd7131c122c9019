/*
 * Holds one row of an inventory register for products in transit, with public display fields and
 * internal raw values, from which the quantity is derived.
 */
#nullable disable
namespace Enterprise.Datasets.Estoque;

public record ObjetoFinalRegistroInventarioProdutosEmTransito
{
    public string ClassificacaoFiscal { get; set; }
    public string CodigoProduto { get; set; }
    public string Discriminacao { get; set; }
    public string Unidade { get; set; }
    /// <summary>
    /// Computed on each read as SaldoCusto minus SaldoCustoDeposito, e.g. 10 minus 4 gives 6; never
    /// null, since both operands are non-nullable.
    /// </summary>
    public decimal? Quantidade => SaldoCusto - SaldoCustoDeposito;
    public decimal? PrecoUnitario { get; set; }
    public decimal? PrecoTotal { get; set; }
    public string ClasseProduto { get; set; }
    public string NomeClasse { get; set; }
    public string TipoClasse { get; set; }
    /// <summary>
    /// Internal members are visible only inside this assembly.
    /// </summary>
    internal decimal SaldoCusto { get; set; }
    internal decimal SaldoCustoDeposito { get; set; }
    internal decimal CustoMedio { get; set; }
    internal decimal IcmsMedio { get; set; }
    internal string CodPro { get; set; }
    internal string CodInterno { get; set; }
    internal string ClasProd { get; set; }
    internal string CF { get; set; }
    internal string ClasFiscal { get; set; }
    internal string DigitoVerificador { get; set; }
    internal string CodigoNcm { get; set; }
}
