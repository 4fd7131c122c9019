/*
 * Declares a mutable record with a product variation's full data, nesting platform and product
 * outputs beside prices, sizes, catalog references and timestamps.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos;

public record VariacaoProdutoECommerceCompletoOutput
{
    public int Codigo { get; set; }

    public string? CodigoProduto { get; set; }

    public string? Referencia { get; set; }

    public int Id { get; set; }

    public string? Nome { get; set; }

    /// <summary>
    /// Nested outputs may be null; record equality compares them through their own Equals.
    /// </summary>
    public PlataformaECommerceOutput? PlataformaECommerce { get; set; }

    public ProdutoECommerceDaVariacaoOutput? ProdutoECommerce { get; set; }

    public string? Variacao1 { get; set; }

    public string? Variacao2 { get; set; }

    public decimal Preco { get; set; }

    public decimal PrecoDeLista { get; set; }

    public decimal PercentualAcrescimoPrecoLista { get; set; }

    public decimal PesoKilos { get; set; }

    public decimal Comprimento { get; set; }

    public decimal Largura { get; set; }

    public decimal Altura { get; set; }

    /// <summary>
    /// Kept apart from the unsuffixed weight and size values; nothing here derives one set from the
    /// other.
    /// </summary>
    public decimal PesoRealKilos { get; set; }

    public decimal ComprimentoReal { get; set; }

    public decimal LarguraReal { get; set; }

    public decimal AlturaReal { get; set; }

    public decimal PesoCubico { get; set; }

    public string? ModalidadeFrete { get; set; }

    public string? Unidade { get; set; }

    public decimal MultiplicadorUnidade { get; set; }

    public string? Ean { get; set; }

    public bool Desativado { get; set; }

    public bool IntegradoSite { get; set; }

    public int? CodigoCatalogo { get; set; }

    public int? OidStatusCatalogo { get; set; }

    public int? CodigoCatalogoProdutoCapa { get; set; }

    public DateTime DataAtualizacaoCadastro { get; set; }

    /// <summary>
    /// Takes part in record equality like every property, so otherwise identical instances with
    /// different values here are unequal.
    /// </summary>
    public DateTime DataHoraConsulta { get; set; }
}
