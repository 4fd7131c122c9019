/*
 * Data class for a state keyed by Sigla. It holds ICMS rates for goods and freight, for
 * contributors and non-contributors, split into inside the state, outside toward Sul and outside
 * toward Norte. It also holds a freight base percentage for each of those three cases and an
 * additional ICMS percentage.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class Estado
    {
        /// <summary>
        /// [Key] makes the string Sigla the primary key.
        /// </summary>
        [Key]
        public string Sigla { get; set; }
        public string Nome { get; set; }
        public string CodigoICMS { get; set; }
        /// <summary>
        /// AliquotaICMS is the only nullable rate; the other decimals default to 0 when unset.
        /// </summary>
        public decimal? AliquotaICMS { get; set; }
        public decimal AliquotaICMSDentroEstadoContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSDentroEstadoContribuinteFrete { get; set; }
        public decimal AliquotaICMSDentroEstadoNaoContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSDentroEstadoNaoContribuinteFrete { get; set; }
        public decimal PercentualBaseCalculoFreteDentroEstado { get; set; }
        public decimal AliquotaICMSForaEstadoSulContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSForaEstadoSulContribuinteFrete { get; set; }
        public decimal AliquotaICMSForaEstadoSulNaoContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSForaEstadoSulNaoContribuinteFrete { get; set; }
        public decimal PercentualBaseCalculoFreteForaEstadoSul { get; set; }
        public decimal AliquotaICMSForaEstadoNorteContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSForaEstadoNorteContribuinteFrete { get; set; }
        public decimal AliquotaICMSForaEstadoNorteNaoContribuinteMercadoria { get; set; }
        public decimal AliquotaICMSForaEstadoNorteNaoContribuinteFrete { get; set; }
        public decimal PercentualBaseCalculoFreteForaEstadoNorte { get; set; }
        public decimal PercentualAdicionalICMS { get; set; }
    }
}
