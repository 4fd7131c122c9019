/*
 * Plain data class. CodigoInconsistencia is a nullable CodigoInconsistenciaCiap enum beside a
 * free-text Inconsistencia string, and Resolvida is a nullable bool. CadastroItemAtivoFixo is a
 * reference the class never relates to CiapItemOid.
 */
using System;

namespace Enterprise.Models
{
    public class ControleCreditoIcmsAtivoPermanenteInconsistencia
    {
        public int Id { get; set; }
        public string Periodo { get; set; }
        public string CodigoFilial { get; set; }
        public int NumeroOrdem { get; set; }
        public string Item { get; set; }
        public int? ControlePatrimonio { get; set; }
        public int CiapItemOid { get; set; }
        public CodigoInconsistenciaCiap? CodigoInconsistencia { get; set; }
        public string Inconsistencia { get; set; }
        public bool? Resolvida { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int UsuarioOid { get; set; }
        public CadastroItemAtivoFixo CadastroItemAtivoFixo { get; set; }
    }
}
