/*
 * Calendar item pointing to a parent calendar by Oid and holding its differing days;
 * DefinirClasseOid sets its class id.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Calendario: Item
    {
        public int OidCalendarioPai { get; set; }        
        public Calendario CalendarioPai { get; set; }

        public IList<DiaDiferente> DiasDiferentes { get; set; }
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Calendario;
        }
    }
}
