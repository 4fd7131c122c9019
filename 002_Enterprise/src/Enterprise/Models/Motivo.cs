using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Motivo : BaseTabela
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public IList<RelacionaObraPerdaVenda> ObrasMotivos { get; set; }
    }
}
