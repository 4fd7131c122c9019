/*
 * Holds one history row of a credit-processing run, linked to its parent ProcessamentoNeoCredit
 * through IdProcessamentoNeoCredit. It keeps the returned status, score, approved limit and the
 * raw JSON that was sent and received.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoProcessamentoNeoCredit
    {
        public int Id { get; set; }
        public int IdProcessamentoNeoCredit { get; set; }
        public ProcessamentoNeoCredit ProcessamentoNeoCredit { get; set; }
        public int OidStatus { get; set; }
        public string StatusNeocredit { get; set; }
        public string Score { get; set; }
        public string Merito { get; set; }
        public string Demerito { get; set; }
        public decimal? LimiteAprovado { get; set; }
        public string Historico { get; set; }
        public DateTime? DataProcessamento { get; set; }
        public string JsonEnvio { get; set; }
        public string JsonRetorno { get; set; }
    }
}
