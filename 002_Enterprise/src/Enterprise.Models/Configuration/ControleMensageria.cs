/*
 * Message dispatch record: user, channel, event and template ids, outgoing payload, request reply,
 * status, attempt count, item input payload and a note. CriadoEm is required, while EnviadoEm and
 * EntregueEm are nullable until filled.
 */
using System;

namespace Enterprise.Models
{
    public class ControleMensageria
    {
        public int Id { get; set; }
        public int OidUsuario { get; set; }
        public DateTime CriadoEm { get; set; }
        public string Canal { get; set; }
        public string PayloadEnvio { get; set; }
        public string RetornoRequisicao { get; set; }
        public string Status { get; set; }
        public int IdEvento { get; set; }
        public int IdModeloMensagem { get; set; }
        public DateTime? EnviadoEm { get; set; }
        public DateTime? EntregueEm { get; set; }
        public int Tentativas { get; set; }
        public string PayloadEntradaItem { get; set; }
        public string Observacao { get; set; }
    }
}
