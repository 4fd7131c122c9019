/*
 * Request body for registering an offer. The user, company and branch ids are excluded from JSON
 * and are filled in by the caller after deserialization. The times are kept as strings that
 * validation parses later.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta;

public record CadastrarOfertaInput
{
  [JsonIgnore]
  public int OidUsuario { get; set; }

  [JsonIgnore]
  public int OidEmpresa { get; set; }

  [JsonIgnore]
  public int OidFilialUsuario { get; set; }

  public string? Nome { get; init; }
  public DateTime? DataInicio { get; init; }
  public DateTime? DataTermino { get; init; }
  /// <summary>
  /// Both times may be blank together, but not just one.
  /// </summary>
  public string? HoraInicio { get; init; }
  public string? HoraTermino { get; init; }
  public bool ValidaParaEcommerce { get; init; } = false;
  public bool ValidaParaVendaIdentificada { get; init; } = false;
  public bool ValidaParaClienteDoProgramaRelacionamento { get; init; } = false;
}
