/*
 * Situation entry for a CMOnline reprocessing control, linked by
 * IdControleReprocessamentoCMOnline, with its own Situacao, time and error message.
 */
using System;

namespace Enterprise.Models
{
    public class ControleReprocessamentoCMOnlineHistorico
    {
        public int Id { get; set; }
        public int IdControleReprocessamentoCMOnline { get; set; }
        public int Situacao { get; set; }
        public DateTime DataSituacao { get; set; }
        public string MensagemErro { get; set; }
    }
}
