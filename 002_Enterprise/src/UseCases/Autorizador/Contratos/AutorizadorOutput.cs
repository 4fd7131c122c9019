/*
 * One authorizer row returned by the listing, with a trimmed name.
 */
namespace Enterprise.UseCases.Autorizador;

public record AutorizadorOutput
{
  public string CodigoSenha { get; set; }

  public string NomeAutorizador { get; set; }
}
