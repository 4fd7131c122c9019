/*
 * Plain data class; Expiracao is nullable, and the class itself never checks it against the
 * current time.
 */
using System;

namespace Enterprise.Models
{
    public class TokenUsuario
    {
        public int Codigo { get; set; }
        public int CodigoUsuario { get; set; }
        public string Hash { get; set; }
        public string Ip { get; set; }
        public DateTime? Expiracao { get; set; }
        public int SessaoAplicativo { get; set; }
    }
}
