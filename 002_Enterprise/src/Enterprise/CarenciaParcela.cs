/*
 * Master-table row linking an installment plan parcel by Oid to its order forecasts.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CarenciaParcela : BaseTabelaMasterEn
    {
        public int ParcelaPlanoOid { get; set; }

        public List<PrevisaoPedido> PrevisoesPedidos { get; set; }
        public ParcelaPlano ParcelaPlano { get; set; }
    }
}
