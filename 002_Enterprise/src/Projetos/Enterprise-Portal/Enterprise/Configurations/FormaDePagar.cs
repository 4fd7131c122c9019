/*
 * Item subclass adding a nullable TaxaPadrao, whose override sets ClasseOid from the FormaDePagar
 * enum value.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class FormaDePagar : Item
    {
        public int? TaxaPadrao { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.FormaDePagar;
        }
    }
}
