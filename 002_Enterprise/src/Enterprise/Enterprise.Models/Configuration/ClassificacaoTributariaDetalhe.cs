/*
 * Holds CBS and IBS reduction percentages for a classification Codigo, with nullable start and end
 * dates for its validity and audit fields.
 */
using System;

namespace Enterprise.Models
{
    public class ClassificacaoTributariaDetalhe
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public decimal PercentualReducaoCBS { get; set; }
        public decimal PercentualReducaoIBS { get; set; }
        public DateTime? DataInicioVigencia { get; set; }
        public DateTime? DataFimVigencia { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPor { get; set; }
    }
}
