/*
 * Input for saving a national CBS and IBS rate row: a null or non-positive Id inserts a row, and a
 * positive Id updates that existing row.
 */
using System;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record SalvarCBSIBS_NacionalInput
    {
        public int? Id {get; set;}
        public decimal PercentualCBS {get; set;}
        public decimal PercentualIBSEstadual {get; set;}
        public decimal PercentualIBSMunicipal {get; set;}
        public DateTime DataInicioVigencia {get; set;}
        public DateTime DataFimVigencia {get; set;}
        public int AtualizadoPorOid {get; set;}
    }
}
