/*
 * Item subtype adding Simbolo; its override sets ClasseOid from ClassesMasterEn.Unidade.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Unidade : Item
    {
        public string Simbolo { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Unidade;
        }
    }
}
