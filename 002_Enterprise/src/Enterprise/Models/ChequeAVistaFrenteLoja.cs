/*
 * Cheque record with document, value, a cache date with separate string time, CgcCpf, cheque
 * number, branch, an Exportado string and order number.
 */
using System;

namespace Enterprise.Models
{
    public class ChequeAVistaFrenteLoja
    {
        public string Documento { get; set; }
        public decimal Valor { get; set; }
        public DateTime DataCache { get; set; }
        public string Hora { get; set; }
        public string CgcCpf { get; set; }        
        public string NumeroCheque { get; set; }
        public string Filial { get; set; }
        public string Exportado { get; set; }
        public int NumeroOrdem { get; set; }
    }
}
