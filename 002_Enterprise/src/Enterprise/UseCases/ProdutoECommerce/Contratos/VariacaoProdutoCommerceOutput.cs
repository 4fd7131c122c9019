/*
 * Declares a mutable record with one product variation's summary fields; as a record, two
 * instances are equal when every property value matches.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos;

public record VariacaoProdutoCommerceOutput
{
    public int Id { get; set; }
    public string? CodigoProdutoErp { get; set; }
    public int Codigo { get; set; }
    public string? Referencia { get; set; }
    public string? Nome { get; set; }
    public bool Principal { get; set; }
    public string? ValorVariacao { get; set; }
    public int? CodigoCatalogo { get; set; }
    public int? OidStatusCatalogo { get; set; }
    public int? CodigoCatalogoProdutoCapa { get; set; }
}
