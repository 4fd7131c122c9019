/*
 * Plain data class with no logic. Filial is an int here, while NumeroEcf, COO and NumeroCupom are
 * strings; GerouP2E2 is also a string, and Data is nullable.
 */
using System;

namespace Enterprise.Models
{
    public class LogECF
    {
        public string NumeroEcf { get; set; }
        public string COO { get; set; }
        public string NumeroCupom { get; set; }
        public int Filial { get; set; }
        public int Caixa { get; set; }
        public DateTime? Data { get; set; }
        public int TipoOperacao { get; set; }
        public int OidOperacao { get; set; }
        public int AtoFinanceiro { get; set; }
        public int NumeroPedidoTEF { get; set; }
        public int OidSerialECF { get; set; }
        public int Oid { get; set; }
        public string GerouP2E2 { get; set; }
        public int NumeroPedido { get; set; }
    }
}
