/*
 * Plain data class with no logic. Every amount, rate and quantity is a nullable decimal, so a
 * field never set stays null rather than zero, and readers must handle null separately.
 * NumeroDeOrdem and NumeroItem are plain ints. Fields come in sets that repeat one shape for
 * Estado, Municipio and CBS. The class never derives one field from another, so ValorIBS is not
 * checked against the Estado and Municipio values.
 */
using System;

namespace Enterprise.Models
{
    public class DadosItemTributos
    {
        public int Id { get; set; }
        public int NumeroDeOrdem { get; set; }
        public int NumeroItem { get; set; }
        /// <summary>
        /// ImpostoSeletivo set: CST and classification code as strings, then base, percentual and
        /// valor.
        /// </summary>
        public string CSTImpostoSeletivo { get; set; }
        public string CodigoClassificacaoTributariaImpostoSeletivo { get; set; }
        public decimal? ValorBaseCalculoImpostoSeletivo { get; set; }
        public decimal? PercentualImpostoSeletivo { get; set; }
        public decimal? ValorImpostoSeletivo { get; set; }
        /// <summary>
        /// CBSIBS set opens with its own CST, code and base; ValorIBS is stored apart from the
        /// Estado and Municipio values below.
        /// </summary>
        public string CSTCBSIBS { get; set; }
        public string CodigoClassificacaoTributariaCBSIBS { get; set; }
        public decimal? ValorBaseCalculoCBSIBS { get; set; }
        public decimal? ValorIBS { get; set; }
        /// <summary>
        /// Estado set: percentual, diferimento percentual and valor, reducao percentual, aliquota
        /// efetiva and final valor; the Municipio and CBS sets below repeat this order.
        /// </summary>
        public decimal? PercentualIBSEstado { get; set; }
        public decimal? PercentualDiferimentoEstado { get; set; }
        public decimal? ValorDiferimentoEstado { get; set; }
        public decimal? PercentualReducaoAliquotaEstado { get; set; }
        public decimal? AliquotaEfetivaEstado { get; set; }
        public decimal? ValorIBSEstado { get; set; }
        public decimal? PercentualIBSMunicipio { get; set; }
        public decimal? PercentualDiferimentoMunicipio { get; set; }
        public decimal? ValorDiferimentoMunicipio { get; set; }
        public decimal? PercentualReducaoAliquotaMunicipio { get; set; }
        public decimal? AliquotaEfetivaMunicipio { get; set; }
        public decimal? ValorIBSMunicipio { get; set; }
        public decimal? PercentualCBS { get; set; }
        public decimal? PercentualDiferimentoCBS { get; set; }
        public decimal? ValorDiferimentoCBS { get; set; }
        public decimal? PercentualReducaoAliquotaCBS { get; set; }
        public decimal? AliquotaEfetivaCBS { get; set; }
        public decimal? ValorCBS { get; set; }
        /// <summary>
        /// Regular set: its own CST and code, then aliquota efetiva and valor pairs for IBSEstado,
        /// IBSMunicipio and CBS.
        /// </summary>
        public string CSTRegular { get; set; }
        public string CodigoClassificacaoTributariaRegular { get; set; }
        public decimal? AliquotaEfetivaRegularIBSEstado { get; set; }
        public decimal? ValorTributoRegularIBSEstado { get; set; }
        public decimal? AliquotaEfetivaRegularIBSMunicipio { get; set; }
        public decimal? ValorTributoRegularIBSMunicipio { get; set; }
        public decimal? AliquotaEfetivaRegularCBS { get; set; }
        public decimal? ValorTributoRegularCBS { get; set; }
        /// <summary>
        /// Monofasica fields: one quantity, AdRem aliquotas for IBS and CBS, then amounts,
        /// diferimento and item totals for each tax.
        /// </summary>
        public decimal? QuantidadeTributadaMonofasica { get; set; }
        public decimal? AliquotaAdRemIBS { get; set; }
        public decimal? AliquotaAdRemCBS { get; set; }
        public decimal? ValorIBSMonofasico { get; set; }
        public decimal? ValorCBSMonofasico { get; set; }
        public decimal? PercentualDiferimentoIBSMonofasico { get; set; }
        public decimal? ValorIBSMonofasicoDiferido { get; set; }
        public decimal? PercentualDiferimentoCBSMonofasico { get; set; }
        public decimal? ValorCBSMonofasicoDiferido { get; set; }
        public decimal? ValorTotalIBSMonofasicoItem { get; set; }
        public decimal? ValorTotalCBSMonofasicoItem { get; set; }
        public decimal? ValorItem { get; set; }
        /// <summary>
        /// The string key and the nullable NumeroItemReferenciado can each be null independently.
        /// </summary>
        public string ChaveAcessoNFeReferenciado { get; set; }
        public int? NumeroItemReferenciado { get; set; }
        /// <summary>
        /// Governamental set: aliquota and valor pairs for Estado, Municipio and CBS.
        /// </summary>
        public decimal? AliquotaGovernamentalEstado { get; set; }
        public decimal? ValorTributoGovernamentalEstado { get; set; }
        public decimal? AliquotaGovernamentalMunicipio { get; set; }
        public decimal? ValorTributoGovernamentalMunicipio { get; set; }
        public decimal? AliquotaGovernamentalCBS { get; set; }
        public decimal? ValorTributoGovernamentalCBS { get; set; }
        /// <summary>
        /// Retida fields repeat the monofasica quantity, AdRem aliquotas and amounts as separate
        /// values.
        /// </summary>
        public decimal? QuantidadeTributadaMonofasicaRetida { get; set; }
        public decimal? AliquotaAdRemIBSRetida { get; set; }
        public decimal? AliquotaAdRemCBSRetida { get; set; }
        public decimal? ValorIBSMonofasicoRetido { get; set; }
        public decimal? ValorCBSMonofasicoRetido { get; set; }
        public decimal? ValorIBSAjuste { get; set; }
        public decimal? ValorCBSAjuste { get; set; }
        public decimal? ValorIBSEstornoCredito { get; set; }
        public decimal? ValorCBSEstornoCredito { get; set; }
    }
}
