/*
 * Chart-of-accounts entity deriving from Item, holding its plan, parent, translation, gain/loss
 * and history oids, hierarchy mask and number, level, analytic and manual-posting flags, period
 * range and SPED nature. DefinirClasseOid fixes the class oid that the Item base uses.
 */
using System;

namespace Enterprise.Models
{
    public class ContaContabil : Item
    {
        public int MetodoTraducaoOid { get; set; }
        public int ContaGanhoPerdaOid { get; set; }
        public int ContaFasbOid { get; set; }
        public int AtributoOid { get; set; }
        public int SubordinadaOid { get; set; }
        public int PlanoContasOid { get; set; }
        public int HistoricoDebitoOid { get; set; }
        public int HistoricoCreditoOid { get; set; }
        public string HierarquiaMascara { get; set; }
        public bool? AceitaLancamentoManual { get; set; }
        /// <summary>
        /// GrupoPrincipalOid and NaturezaSpedOid are typed as enums (TipoContaContabil and
        /// NaturezaContaContabilSped), so they hold enum values; only NaturezaSpedOid is
        /// non-nullable.
        /// </summary>
        public TipoContaContabil? GrupoPrincipalOid { get; set; }
        public int? Nivel { get; set; }
        public int? MaximoDivisoes { get; set; }
        public bool? Analitica { get; set; }
        public int? UltimaPagina { get; set; }
        public DateTime? PeriodoFinal { get; set; }
        public DateTime? PeriodoInicial { get; set; }
        public int? ValidaSinal { get; set; }
        public int? NaturezaSaldo { get; set; }
        public int? DigitoVerificador { get; set; }
        public string CodigoReduzido { get; set; }
        public string HierarquiaNumero { get; set; }
        public NaturezaContaContabilSped NaturezaSpedOid { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 110;
        }
    }
}
