/*
 * Plain data class pairing CiapOid with a ControleCreditoIcmsAtivoPermanente object, plus a
 * nullable ControlePatrimonio and AtualizadoEm; nothing here keeps the oid and the object in step.
 */
using System;

namespace Enterprise.Models
{
    public class ControleCreditoIcmsAtivoPermanenteHistorico
    {
        public int Id { get; set; }
        public string Periodo { get; set; }
        public string CodigoFilial { get; set; }
        public int NumeroOrdem { get; set; }
        public string Item { get; set; }
        public int? ControlePatrimonio { get; set; }
        public int CiapOid { get; set; }
        public int CiapItemOid { get; set; }
        public string Historico { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int UsuarioOid { get; set; }
        public ControleCreditoIcmsAtivoPermanente ControleCreditoIcmsAtivoPermanente { get; set; }
    }
}
