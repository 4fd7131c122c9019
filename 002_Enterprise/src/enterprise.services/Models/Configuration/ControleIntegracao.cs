/*
 * Property bag with no behavior that holds integration, operation and status oids, primary and
 * related keys as text, operation and status dates, an error type id and a note.
 */
using System;

namespace Enterprise.Models
{
    public class ControleIntegracao
    {
        public int OidIntegracao { get; set; }
        public string ChavePrimaria { get; set; }
        public string ChavePrimariaRelacionada { get; set; }
        public int OidOperacao { get; set; }
        public DateTime DataOperacao { get; set; }
        public int OidStatus { get; set; }
        public DateTime DataStatus { get; set; }
        public int IdTipoErro { get; set; }
        public string Observacao { get; set; }
    }
}
