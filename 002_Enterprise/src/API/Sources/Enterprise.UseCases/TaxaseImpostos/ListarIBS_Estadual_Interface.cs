/*
 * Output shapes for a state-level IBS rate listing. Each IBS_EstadualOutput holds one rate's
 * percentages, validity dates and last-update details, and ListarIBS_EstadualOutput gathers them
 * in its Aliquotas_IBS_Estadual list.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record IBS_EstadualOutput
    {
        public int ID { get; set; }
        public string UF { get; set; }
        public decimal PercentualIBS { get; set; }
        public decimal PercentualVariacaoAliqReferencia { get; set; }
        public System.DateTime DataInicioVigencia { get; set; }
        public System.DateTime DataFimVigencia { get; set; }
        public System.DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPorOid { get; set; }
        public string AtualizadoPorNome { get; set; }
    }

    public record ListarIBS_EstadualOutput
    {
        public List<IBS_EstadualOutput> Aliquotas_IBS_Estadual { get; set; }
    }
}
