/*
 * Stores a state-level IBS rate keyed by UF, with its variation from the reference rate, a
 * validity window and stamps of who last updated it.
 */
#region Usings
using System;

#endregion

namespace Enterprise.Models
{
    public class IBS_Estadual : BaseTabela
    {
        public int Id { get; set; }
        public string UF { get; set; }
        public decimal PercentualIBS { get; set; }
        public decimal PercentualVariacaoAliqReferencia { get; set; }
        public DateTime? DataInicioVigencia { get; set; }
        public DateTime? DataFimVigencia { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPor { get; set; }
    }
}
