/*
 * Status entry of a messaging control record, linked by IdControleMensageria. It holds the request
 * reply, a note, a user and an external message id.
 */
using System;

namespace Enterprise.Models
{
    public class ControleMensageriaHistorico
    {
        public int Id { get; set; }
        public int IdControleMensageria { get; set; }
        public DateTime? CriadoEm { get; set; }
        public string Status { get; set; }
        public string RetornoRequisicao { get; set; }
        public string Observacao { get; set; }
        public int OidUsuario { get; set; }
        public string IdMensagemWhatsapp { get; set; }
    }
}
