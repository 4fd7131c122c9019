/*
 * Holds a record with a nullable Id, Nome, an Inativo flag and three lists of link records
 * (RelacionaObraFase, RelacionaObraLojaCompra, RelacionaObraPerdaVenda), each of which references
 * FaseObra back.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class FaseObra
    {
        public int? Id { get; set; }
        public bool Inativo { get; set; }
        public string Nome { get; set; }
        public IList<RelacionaObraFase> ObrasFases { get; set; }
        public IList<RelacionaObraLojaCompra> RelacionamentoObrasLojasCompra { get; set; }
        public IList<RelacionaObraPerdaVenda> RelacionamentoObrasMotivosPerdaVenda { get; set; }
    }
}
