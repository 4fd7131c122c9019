/*
 * Data holder with no logic. It combines per-channel send flags, an optional silence window held
 * as two nullable TimeSpan values, a MaximoTentativas count and creation and update timestamps.
 */
using System;

namespace Enterprise.Models
{
    public class EventoMensageria
    {
        public int Id { get; set; }
        public string NomeInterno { get; set; }
        public string Nome { get; set; }
        public bool EnviarEmail { get; set; }
        public bool EnviarWhatsapp { get; set; }
        public bool EnviarNotificacao { get; set; }
        public bool Interno { get; set; }
        public bool Ativo { get; set; }
        /// <summary>
        /// Both ends are nullable, so either one may be absent; no rule here ties them together.
        /// </summary>
        public TimeSpan? HoraSilencioInicio { get; set; }
        public TimeSpan? HoraSilencioFim { get; set; }
        public int MaximoTentativas { get; set; }
        public int OidUsuario { get; set; }
        public DateTime CriadoEm { get; set; }
        public DateTime AtualizadoEm { get; set; }
    }
}
