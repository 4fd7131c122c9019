/*
 * Item subtype whose override sets ClasseOid from ClassesMasterEn.TipoPesquisa; CalcularPrecos
 * reads TipoOid to pick a stage, SinalOid for sign handling, plus Cascata and BaseComIPI.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TipoPesquisa : Item
    {
        public bool BaseComIPI { get; set; }
        public bool Cascata { get; set; }
        public int OidBaseCalculo { get; set; }
        public int? OidCalculo { get; set; }
        public int SinalOid { get; set; }
        public int TipoOid { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.TipoPesquisa;
        }
    }
}
