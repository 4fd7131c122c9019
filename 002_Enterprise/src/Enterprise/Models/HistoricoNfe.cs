/*
 * NF-e history text per order number, with an optional processing time and an optional user
 * number.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class HistoricoNfe
    {
        public DateTime? DataProcessamento { get; set; }
        public string Historico { get; set; }
        public int NumeroOrdem { get; set; }
        public int? Usuario { get; set; }
    }
}
