/*
 * Rate record holding CBS and state and municipal IBS percentages with an optional validity
 * window; AtualizadoEm and AtualizadoPor record the last update, the latter nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class CBSIBS_Nacional : BaseTabela
    {
        public int Id { get; set; }
        public decimal PercentualCBS { get; set; }
        public decimal PercentualIBSEstadual { get; set; }
        public decimal PercentualIBSMunicipal { get; set; }
        public DateTime? DataInicioVigencia { get; set; }
        public DateTime? DataFimVigencia { get; set; }
        public DateTime AtualizadoEm { get; set; }
        public int? AtualizadoPor { get; set; }
    }
}
