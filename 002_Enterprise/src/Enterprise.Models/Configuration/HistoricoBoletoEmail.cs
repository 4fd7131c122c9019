/*
 * Text entry for a boleto e-mail control, with the user and an optional update time.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoBoletoEmail
    {
        public int IdControleBoletoEmail { get; set; }
        public int OidUsuario { get; set; }
        public DateTime? DataAtualizacao { get; set; }
        public string Historico { get; set; }
    }
}
