/*
 * Keeps session tokens in a process-wide static list. CriarSessao adds a new GUID string and
 * returns it, and ValidarSessao checks membership. Both hold one shared lock. This class never
 * removes tokens.
 */
namespace Enterprise.Web.SSR.Sessao
{
  public class ControleTokenSessaoParaLogsEmMemoria : IControleTokenSessaoParaLogs
  {
    public static List<string> TokensSessao { get; set; }

    private static readonly object TokensSessaoLock = new object();

    static ControleTokenSessaoParaLogsEmMemoria()
    {
      TokensSessao = new List<string>();
    }

    public string CriarSessao()
    {
      string novoToken = Guid.NewGuid().ToString();
      lock (TokensSessaoLock)
      {
        TokensSessao.Add(novoToken);
      }
      return novoToken;
    }

    public bool ValidarSessao(string tokenSessao)
    {
      lock (TokensSessaoLock)
      {
        return TokensSessao.Contains(tokenSessao);
      }
    }
  }
}
