/*
 * Links a payment plan, both by PlanoDePagamentoOid and by navigation, to its list of
 * CarenciaParcela entries.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ParcelaPlano : BaseTabelaMasterEn
    {
        public int PlanoDePagamentoOid { get; set; }

        public List<CarenciaParcela> CarenciasParcelas { get; set; }

        public PlanoPagamento PlanoPagamento { get; set; }
    }
}
