/*
 * Specialises Item with the hierarchy strings, Nivel, MaximoDeDivisoes, an AceitaLancamento flag
 * and a TpoInterferencias list.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TPO : Item
    {
        public bool AceitaLancamento { get; set; }
        public string HierarquiaMascara { get; set; }
        public string HierarquiaNumero { get; set; }
        public int MaximoDeDivisoes { get; set; }
        public int Nivel { get; set; }
        public IList<TpoInterferencia> TpoInterferencias { get; set; }

        protected override void DefinirClasseOid()
        {
            // Takes ClasseOid from the ClassesMasterEn enum cast to int, rather than from a
            // category constant.
            ClasseOid = (int)ClassesMasterEn.TPO;
        }
    }
}
