namespace Enterprise.Web.SSR.Sessao
{
  public class ControleTokenSessaoParaLogsEmMemoria : IControleTokenSessaoParaLogs
  {
    public static List<string> TokensSessao { get; set; }

    static ControleTokenSessaoParaLogsEmMemoria()
    {
      TokensSessao = new List<string>();
    }

    public string CriarSessao()
    {
      string novoToken = Guid.NewGuid().ToString();
      TokensSessao.Add(novoToken);
      return novoToken;
    }

    public bool ValidarSessao(string tokenSessao)
    {
      return TokensSessao.Contains(tokenSessao);
    }
  }
}
