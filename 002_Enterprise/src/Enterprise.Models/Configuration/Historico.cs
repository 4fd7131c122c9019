/*
 * An Item that carries a Texto. Its DefinirClasseOid override sets ClasseOid to
 * ClassesMasterEn.Historico.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Historico : Item
    {
        public string Texto { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Historico;
        }
    }
}
