/*
 * Update request; null, zero or blank optional fields leave the stored brand values unchanged.
 */
namespace Enterprise.UseCases.MarcaECommerce;

public record AtualizarMarcaECommerceInput
{
    public int OidPlataforma { get; set; }
    public int? Codigo { get; set; }
    public string? Nome { get; set; }
    public int? CodigoCatalogo { get; set; }
}
