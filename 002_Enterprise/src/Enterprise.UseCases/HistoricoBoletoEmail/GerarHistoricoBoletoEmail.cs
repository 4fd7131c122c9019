/*
 * Input records with no logic: a history entry for a boleto e-mail control record, and an optional
 * nested payload carrying a send situation and a nullable error situation.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Historico;
using Enterprise.Utils;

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

    public record AtualizarEnvioControleBoletoEmailInput
    {
        public int SituacaoEnvio { get; set; }
        public int? SituacaoErro { get; set; }
    }
}
