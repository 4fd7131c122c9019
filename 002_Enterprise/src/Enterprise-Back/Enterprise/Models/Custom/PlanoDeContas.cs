/*
 * Chart-of-accounts item with currency, equivalent and legal-entity keys. It has tri-state
 * switches for automatic codes, balance updates and reduced-code or check-digit access, an
 * optional period, a default structure string and a required Integravel flag. Its ClasseOid is
 * 120.
 */
using System;

namespace Enterprise.Models
{
    public class PlanoDeContas : Item
    {
        public int MoedaOid { get; set; }

        public int EquivalenteOid { get; set; }

        public int PessoaJuridicaOid { get; set; }

        public bool? CodigoAutomatico { get; set; }

        public bool? AtualizaSaldo { get; set; }

        public DateTime? PeriodoFinal { get; set; }

        public DateTime? PeriodoInicial { get; set; }

        public bool? AcessoPorCodigoReduzido { get; set; }

        public bool? AcessoPorDigitoDeControle { get; set; }

        public string EstruturaPadrao { get; set; }

        public bool Integravel { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 120;
        }
    }
}
