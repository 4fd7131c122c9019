/*
 * Links an Obra to a StatusObra; StatusId is nullable, so a link may carry no status.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraStatus
    {
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
        public StatusObra Status { get; set; }
        public int? StatusId { get; set; }
    }
}
