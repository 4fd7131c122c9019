/*
 * Log record with no logic holding CaixaOid, CodigoGerente, the CodigoOperadorEntrada and
 * CodigoOperadorSaida codes, Modulo and a nullable Data.
 */
using System;

namespace Enterprise.Models
{
    public class LogOperadorCaixa
    {
        public string Item { get; set; }
        public int CaixaOid { get; set; }
        public string CodigoGerente { get; set; }
        public string CodigoOperadorEntrada { get; set; }
        public string CodigoOperadorSaida { get; set; }
        public DateTime? Data { get; set; }
        public string Modulo { get; set; }
    }
}
