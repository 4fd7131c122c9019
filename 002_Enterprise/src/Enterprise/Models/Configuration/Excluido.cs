/*
 * Data holder with no logic. ExcluidoPor is the only nullable field, so a missing author is null,
 * while ExcluidoEm defaults to DateTime.MinValue when unset.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Excluido
    {
        public int AplicativoOid { get; set; }
        public int ClasseOid { get; set; }
        public string Codigo { get; set; }
        public DateTime ExcluidoEm { get; set; }
        public int? ExcluidoPor { get; set; }
        public string Nome { get; set; }
        public int Oid { get; set; }
    }
}
