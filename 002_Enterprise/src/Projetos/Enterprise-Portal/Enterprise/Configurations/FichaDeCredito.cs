/*
 * Property-only credit record for a person, with general, monthly and current-account limits as
 * decimals, an integer credit type, and nullable date and currency fields that may stay unset.
 */
using System;

namespace Enterprise.Models
{
    public class FichaDeCredito
    {
        public int Oid { get; set; }
        public DateTime? Data { get; set; }
        public int OidPessoa { get; set; }
        public int? OidMoeda { get; set; }
        public int OidUsuario { get; set; }
        public DateTime? DataRegistroLimiteDeCredito { get; set; }
        public decimal LimiteDeCredito { get; set; }
        public int TipoDeCredito { get; set; }
        public string Observacao { get; set; }
        public decimal LimiteMensal { get; set; }
        public decimal LimiteContaCorrente { get; set; }
        public int Ident { get; set; }
    }
}
