/*
 * Holds a seed number with its occurrence, group Oid and type text, with no navigation properties.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Semente
    {
        public int NumeroSemente { get; set; }
        public int Ocorrencia { get; set; }
        public int OidGrupo { get; set; }
        public string Tipo { get; set; }
    }
}
