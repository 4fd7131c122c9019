/*
 * Input for GerarHistoricoBoletoEmail. AtualizarEnvioControleBoletoEmailInput is required, and its
 * SituacaoEnvio checked, only when AtualizarControleBoletoEmail is true.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.HistoricoBoletoEmail
{
  public record GerarHistoricoBoletoEmailInput
  {
    public int IdControleBoletoEmail { get; set; }
    public string Historico { get; set; }
    public int OidUsuario { get; set; }
    public bool AtualizarControleBoletoEmail { get; set; }
    public AtualizarEnvioControleBoletoEmailInput AtualizarEnvioControleBoletoEmailInput { get; set; }
  }
}
