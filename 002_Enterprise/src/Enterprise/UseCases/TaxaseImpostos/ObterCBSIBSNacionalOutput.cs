/*
 * Holds one national CBS/IBS rate row: three percentages, a validity window filled with fixed
 * dates when NULL, and an optional last-update time, user OID and name.
 */
using System;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ObterCBSIBS_NacionalOutput
    {
        public int ID { get; set; }
        public decimal PercentualCBS { get; set; }
        public decimal PercentualIBSEstadual { get; set; }
        public decimal PercentualIBSMunicipal { get; set; }
        public DateTime DataInicioVigencia { get; set; }
        public DateTime DataFimVigencia { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPorOid { get; set; }
        public string AtualizadoPorNome { get; set; }
    }
}
