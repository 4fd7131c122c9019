/*
 * Payment plan item with a document-type key and its ParcelaPlano list, whose entries point back
 * through PlanoPagamento. Its ClasseOid is 249.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class PlanoPagamento : Item
    {
        public int TipoDeDocumentoOid { get; set; }

        public List<ParcelaPlano> ParcelasPlanos { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 249;
        }
    }
}
