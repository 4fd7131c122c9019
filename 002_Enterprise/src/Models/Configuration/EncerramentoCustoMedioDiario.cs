/*
 * Data class for a daily average-cost closing with Id, Observacao and an optional closing date.
 */
using System;

namespace Enterprise.Models
{
    public class EncerramentoCustoMedioDiario
    {
        public int Id { get; set; }
        public string Observacao { get; set; }
        public DateTime? DataEncerramento { get; set; }
    }
}
