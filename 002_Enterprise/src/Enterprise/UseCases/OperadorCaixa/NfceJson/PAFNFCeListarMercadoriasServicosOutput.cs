/*
 * Holds the product list that the PAF NFC-e product listing returns: a wrapper record around a
 * list of product rows, each with codes, description, unit, tax flags, rates, unit price and
 * origin.
 */
namespace Enterprise.UseCases.OperadorCaixa;

public record PAFNFCeListarMercadoriasServicosOutput
{
    public List<MercadoriasServicosOutput> MercadoriasServicos { get; set; } = null!;
}

public record MercadoriasServicosOutput
{
    public string CodigoProduto { get; set; } = null!;
    public string CodigoCEST { get; set; } = null!;
    public string CodigoNCM { get; set; } = null!;
    public string DescricaoProduto { get; set; } = null!;
    public string UnidadeProduto { get; set; } = null!;
    public string IAT { get; set; } = null!;
    public string IPPT { get; set; } = null!;
    public string SituacaoTributaria { get; set; } = null!;
    public float AliquotaICMS { get; set; }
    public float ValorUnitarioOperacao { get; set; }
    /// <summary>
    /// Zero when the product has no fiscal classification match, because the query defaults it.
    /// </summary>
    public decimal PercentualIPI { get; set; }
    public string OrigemProduto { get; set; } = null!;
}
