/*
 * Plain data class holding a code, a description, and nullable last-update time and updater
 * values.
 */
using System;

namespace Enterprise.Models
{
    public class SituacaoTributaria
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPor { get; set; }
    }
}
