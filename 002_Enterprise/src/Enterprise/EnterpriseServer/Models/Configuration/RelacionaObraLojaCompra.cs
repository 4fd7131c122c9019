/*
 * Three-way link of Obra, FaseObra and a PessoaJuridica in LojaCompra, each stored as object
 * reference and integer key.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraLojaCompra
    {
        public FaseObra FaseObra { get; set; }
        public int FaseObraId { get; set; }
        public PessoaJuridica LojaCompra { get; set; }
        public int LojaCompraOid { get; set; }
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
    }
}
