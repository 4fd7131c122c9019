/*
 * Filter fields for listing authorizers; empty fields are not applied.
 */
namespace Enterprise.UseCases.Autorizador;

public record AutorizadorInput
{
  public string CodigoSenha { get; set; }

  public string NomeAutorizador { get; set; }
}
