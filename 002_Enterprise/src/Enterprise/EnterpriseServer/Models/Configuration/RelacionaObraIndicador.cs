/*
 * Links an Obra to a Pessoa in ProfissionalIndicador, each as object reference plus integer key,
 * with no logic.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraIndicador
    {
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
        public Pessoa ProfissionalIndicador { get; set; }
        public int ProfissionalIndicadorOid { get; set; }
    }
}
