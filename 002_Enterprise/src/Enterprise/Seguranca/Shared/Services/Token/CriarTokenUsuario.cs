/*
 * Builds a login token for a user and stores it through the given EF context. The Hash is the
 * login name, stored password and raw client IP joined by '§' and AES-encrypted. The Ip field
 * instead gets the server's IPv4 address when the client IP is loopback. Expiry is local time plus
 * 14400 minutes (ten days).
 */
using System.Net;
using System.Net.Sockets;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Enterprise.Utils;

namespace Enterprise.UseCases.Seguranca.Common
{
  public class CriarTokenUsuario{
    public TokenUsuario Executar(FazerLoginUsuarioInput dadosUsuarioInput, Models.Usuario usuario, string ip, int sessaoAplicativo, EnterpriseDBContext dbContext)
    {
      var tokenUsuario = new TokenUsuario()
      {
        CodigoUsuario = usuario.Oid,
        Hash = _CriarHash(dadosUsuarioInput.Usuario, usuario.Senha, ip),
        Ip = TratarEnderecoIp(ip),
        Expiracao = DefinirExpiracao(),
        SessaoAplicativo = sessaoAplicativo
      };

      // Only a non-empty hash is added and saved; otherwise the unsaved token is still returned to
      // the caller.
      if (!String.IsNullOrEmpty(tokenUsuario.Hash))
      {
        dbContext.TokenUsuario.Add(tokenUsuario);
        dbContext.SaveChanges();
      }

      return tokenUsuario;
    }

    private string TratarEnderecoIp(string ip)
    {
      if (ip == "::1" || ip == "127.0.0.1")
      {
        return ObterIpServidorLocal();
      }

      return ip;
    }
    private string ObterIpServidorLocal()
    {
      var ip = "127.0.0.1";

      try
      {
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        // If the host has several IPv4 addresses, the last one listed wins; on any DNS error the
        // loopback default is kept.
        foreach (var enderecoIp in host.AddressList)
        {
          if (enderecoIp.AddressFamily == AddressFamily.InterNetwork)
          {
            ip = enderecoIp.ToString();
          }
        }
      }
      catch (Exception)
      {

      }

      return ip;
    }

    private DateTime DefinirExpiracao()
     {
      return DateTime.Now.AddMinutes(14400d);
     }

    private string _CriarHash(string login, string senha, string ip){
      // ObterDadosDoTokenUsuario splits on this same separator, so the field order here must stay
      // login, password, IP.
      var compilado = $"{login}§{senha}§{ip}";

      return Criptografia.CriptografarAES(compilado, "CHAVE_AES_PLACEHOLDER");
   }
 }
}
