/*
 * Links an Obra to a PessoaFisica Tecnico, each stored both as an object reference and as an
 * integer key.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraTecnico
    {
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
        public PessoaFisica Tecnico { get; set; }
        public int TecnicoOid { get; set; }
    }
}
