/*
 * CMOnline reprocessing control holding a closing date, an integer Situacao with its time, and an
 * error message.
 */
using System;

namespace Enterprise.Models
{
    public class ControleReprocessamentoCMOnline
    {
        public int Id { get; set; }
        public DateTime DataEncerramento { get; set; }
        public int Situacao { get; set; }
        public DateTime DataSituacao { get; set; }
        public string MensagemErro { get; set; }
    }
}
