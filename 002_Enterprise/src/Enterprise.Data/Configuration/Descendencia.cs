/*
 * Superior-to-inferior link between two Categoria records, held both as oids and as references.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Descendencia
    {
        public Categoria CategoriaInferior { get; set; }
        public Categoria CategoriaSuperior { get; set; }
        public int Oid { get; set; }
        public int OidCategoriaInferior { get; set; }
        public int OidCategoriaSuperior { get; set; }
    }
}
