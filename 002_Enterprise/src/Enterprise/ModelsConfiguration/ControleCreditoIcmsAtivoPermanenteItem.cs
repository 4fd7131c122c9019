/*
 * Plain data class whose ValorIcmsApropriar, CoeficienteAproveitamentoIcms and ValorIcmsApropriado
 * are stored independently, none computed from the others. MesAnoParcela is nullable, and a
 * ControleCreditoIcmsAtivoPermanente reference sits beside CiapOid.
 */
using System;

namespace Enterprise.Models
{
    public class ControleCreditoIcmsAtivoPermanenteItem
    {
        public int CiapItemOid { get; set; }
        public int CiapOid { get; set; }
        public string CodigoPatrimonio { get; set; }
        public DateTime? MesAnoParcela { get; set; }
        public int NumeroParcela { get; set; }
        public decimal ValorIcmsApropriar { get; set; }
        public decimal CoeficienteAproveitamentoIcms { get; set; }
        public decimal ValorIcmsApropriado { get; set; }
        public string MotivoBaixa { get; set; }
        public string PeriodoEnviado { get; set; }
        public ControleCreditoIcmsAtivoPermanente ControleCreditoIcmsAtivoPermanente { get; set; }
    }
}
