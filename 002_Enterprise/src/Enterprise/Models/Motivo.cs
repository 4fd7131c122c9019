/*
 * Reason table on BaseTabela keyed by the string Codigo through [Key], with a name and a list of
 * RelacionaObraPerdaVenda rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class Motivo : BaseTabela
    {
        [Key]
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public IList<RelacionaObraPerdaVenda> ObrasMotivos { get; set; }
    }
}
