/*
 * Link record pairing Obra and DestinoImovel, each as object and integer id; nothing here keeps
 * the two in sync.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class RelacionaObraDestinoImovel
    {
        public DestinoImovel DestinoImovel { get; set; }
        public int DestinoImovelId { get; set; }
        public Obra Obra { get; set; }
        public int ObraId { get; set; }
    }
}
