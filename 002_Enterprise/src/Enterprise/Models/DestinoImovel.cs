/*
 * Named property destination with an inactive flag and a nullable Id. ObrasDestinoImoveis has no
 * initializer, so it stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DestinoImovel
    {
        public int? Id { get; set; }
        public bool Inativo { get; set; }
        public string Nome { get; set; }
        public IList<RelacionaObraDestinoImovel> ObrasDestinoImoveis { get; set; }
    }
}
