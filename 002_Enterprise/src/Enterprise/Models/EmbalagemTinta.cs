/*
 * Tint packaging entry with capacity, an optional internal code, an external code, a name, the
 * tint system number and the last update time.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class EmbalagemTinta
    {
        public DateTime? AtualizadoEm { get; set; }
        public decimal Capacidade { get; set; }
        public int? CodigoEmbalagem { get; set; }
        public string CodigoEmbalagemExterno { get; set; }
        public string NomeEmbalagem { get; set; }
        public int SistemaTintometrico { get; set; }
    }
}
