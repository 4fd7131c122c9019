/*
 * Reverses the hash built by CriarTokenUsuario: decrypts with the same key and splits on '§' into
 * login, password and IP. Executar returns null on any failure, such as undecryptable text or
 * fewer than three parts.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.Seguranca.Common
{
  public class ObterDadosDoTokenUsuario
  {
    public TokenUsuarioDados Executar(string token)
    {
      try
      {
        return ObterDadosDoToken(token);
      }
      catch (Exception)
      {
        return null;
      }
    }
    public TokenUsuarioDados ObterDadosDoToken(string token)
    {
      var pacote = Criptografia.DescriptografarAES(token, "CHAVE_AES_PLACEHOLDER");

      var partes = pacote.Split('§');

      return new TokenUsuarioDados
      {
        Usuario = partes[0],
        Senha = partes[1],
        Ip = partes[2],
      };
    }
  }

  public record TokenUsuarioDados
  {
    public string Usuario {get; set;}
    public string Senha {get; set;}
    public string Ip {get; set;}
  }
}
