/*
 * Links an Obra to a FaseObra by id and reference, with an optional DataReferencia that may be
 * null.
 */
using System;

namespace Enterprise.Models
{
    public class RelacionaObraFase
    {
        public int ObraId { get; set; }
        public int FaseObraId { get; set; }
        public DateTime? DataReferencia { get; set; }
        public Obra Obra { get; set; }
        public FaseObra FaseObra { get; set; }
    }
}
