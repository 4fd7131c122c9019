/*
 * All fields are nullable; on update a null Nome or Codigo keeps the stored value.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce {
  using System.Collections.Generic;

  public record CadastrarAtualizarCaracteristicaECommerceInput
  {
    public int? OidPlataforma { get; set; }
    public int? Codigo { get; set; }
    public string? Nome { get; set; }
    public List<string>? ValoresCaracteristica { get; set; }
  }
}
