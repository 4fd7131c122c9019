/*
 * Links Obra, FaseObra and Motivo; FaseObra's integer key here is named IdFase rather than
 * FaseObraId, and Motivo carries no integer key field.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraPerdaVenda
    {
        public string CodigoMotivoPerdaVenda { get; set; }
        public FaseObra FaseObra { get; set; }
        public int IdFase { get; set; }
        public Motivo Motivo { get; set; }
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
    }
}
