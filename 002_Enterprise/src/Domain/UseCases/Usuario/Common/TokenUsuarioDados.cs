/*
 * Holds the three values recovered from a decrypted user token.
 */
namespace Enterprise.UseCases.Usuario.Common
{
  public record TokenUsuarioDados
  {
    public string Usuario { get; set; }
    public string Senha { get; set; }
    public string Ip { get; set; }
  }
}
