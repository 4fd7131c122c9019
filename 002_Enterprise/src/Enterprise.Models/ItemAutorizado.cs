/*
 * Records a user's authorisation for an item, with the approver, the canceller and the approval
 * and cancel times.
 */
#region Usings
using System;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemAutorizado
     */
    public class ItemAutorizado : BaseTabelaMasterEn
    {
        public int OidPessoa { get; set; }
        public int OidItem { get; set; }
        public int OidAprovadoPor { get; set; }
        public int OidCanceladoPor { get; set; }
        public string Observacao { get; set; }
        public string Codigo { get; set; }
        public DateTime? Cancelado { get; set; }
        public DateTime? Aprovado { get; set; }
        /// <summary>
        /// Excluded from the mapping by NotMapped, so the branch code travels with the object but
        /// is not stored.
        /// </summary>
        [NotMapped]
        public string CodigoFilial { get; set; }
    }
}
