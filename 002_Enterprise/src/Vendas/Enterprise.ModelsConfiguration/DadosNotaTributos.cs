/*
 * Holds the IBS, CBS and selective-tax totals of one invoice as settable properties with no logic:
 * state and municipal amounts, deferrals, monophasic and retained amounts, credit reversals, debit
 * and credit note types, delivery forecast and assessment period.
 */
using System;

namespace Enterprise.Models
{
    public class DadosNotaTributos
    {
        /// <summary>
        /// NumeroDeOrdem is the only non-nullable property here, so it reads 0 when never set.
        /// </summary>
        public int NumeroDeOrdem { get; set; }
        public int? CodigoMunicipioFatoGeradorIBS { get; set; }
        /// <summary>
        /// These two codes are bytes, so any value must fit 0 to 255, and each may be null.
        /// </summary>
        public byte? TipoEnteGovernamental { get; set; }
        public byte? TipoOperacaoGovernamental { get; set; }
        public decimal? PercentualRedutor { get; set; }
        public decimal? TotalImpostoSeletivo { get; set; }
        public decimal? TotalBaseCalculoIBSCBS { get; set; }
        public decimal? TotalDiferimentoEstado { get; set; }
        public decimal? TotalIBSEstado { get; set; }
        public decimal? TotalDiferimentoMunicipio { get; set; }
        public decimal? TotalIBSMunicipio { get; set; }
        public decimal? TotalIBS { get; set; }
        public decimal? TotalDiferimentoCBS { get; set; }
        public decimal? TotalCBS { get; set; }
        public decimal? TotalIBSMonofasico { get; set; }
        public decimal? TotalCBSMonofasica { get; set; }
        public decimal? TotalNotaFiscal { get; set; }
        public decimal? TotalIBSMonofasicoRetido { get; set; }
        public decimal? TotalCBSMonofasicaRetido { get; set; }
        public string TipoNotaFiscalDebito { get; set; }
        public string TipoNotaFiscalCredito { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public string CompetenciaApuracao { get; set; }
        public decimal? TotalIBSEstornoCredito { get; set; }
        public decimal? TotalCBSEstornoCredito { get; set; }
    }
}
