/*
 * Plain data class; FilialUtilizada is an object reference, while ItemOid, UnidadeOid and
 * UtilizadoOid are bare ints the class never resolves.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Utilizacao
    {
        public Filial FilialUtilizada { get; set; }
        public int ItemOid { get; set; }
        public int Oid { get; set; }
        public decimal Quantidade { get; set; }
        public int UnidadeOid { get; set; }
        public int UtilizadoOid { get; set; }
    }
}
