/*
 * Holds the signed-in user's identity and selected company and branch, plus helpers that project
 * FiliaisAutorizadas. Each helper returns an empty collection instead of null when the list is
 * null.
 */
using Enterprise.UseCases.Filial;

namespace Enterprise.Web
{
  public record UsuarioLogado
  {
    public int? OidUsuario { get; set; }
    public string Nome { get; set; }
    public string Token { get; set; }
    public bool Logado { get; set; }
    public int? OidEmpresa { get; set; }
    public int? OidFilial { get; set; }
    public List<FilialAutorizadaOutput> FiliaisAutorizadas { get; set; }

    public int[] ObterOidsFiliaisAutorizadas()
    {
      var retorno = FiliaisAutorizadas?.Select(x => x.Oid)?.ToArray();
      return retorno ?? new int[0];
    }

    public string[] ObterCodigosFiliaisAutorizadas()
    {
      var retorno = FiliaisAutorizadas?.Select(x => x.Codigo)?.ToArray();
      return retorno ?? new string[0];
    }

    public List<FilialAutorizadaOutput> ObterFiliaisAutorizadasNaEmpresa()
    {
      // A null OidEmpresa counts as 0, so then only branches with EmpresaOid 0 match. The same
      // holds in the two methods below.
      var retorno = FiliaisAutorizadas?.Where(x => x.EmpresaOid == OidEmpresa.GetValueOrDefault())?.ToList();
      return retorno ?? new List<FilialAutorizadaOutput>();
    }

    public string[] ObterCodigosFiliaisAutorizadasNaEmpresa()
    {
      var retorno = FiliaisAutorizadas?.Where(x => x.EmpresaOid == OidEmpresa.GetValueOrDefault())?.Select(x => x.Codigo)?.ToArray();
      return retorno ?? new string[0];
    }

    public int[] ObterOidsEmpresasAutorizadas()
    {
      // Distinct because several branches can share a company: branches of companies 1, 1 and 2
      // give [1, 2].
      var retorno = FiliaisAutorizadas?.Select(x => x.EmpresaOid)?.Distinct()?.ToArray();
      return retorno ?? new int[0];
    }

    public int[] ObterOidsFiliaisAutorizadasNaEmpresa()
    {
      var retorno = FiliaisAutorizadas?.Where(x => x.EmpresaOid == OidEmpresa.GetValueOrDefault())?.Select(x => x.Oid)?.ToArray();
      return retorno ?? new int[0];
    }
  }
}
