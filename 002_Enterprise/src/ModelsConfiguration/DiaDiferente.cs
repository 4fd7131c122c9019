/*
 * Data class for a named date of a Calendario, typed by TipoDiaDiferente, with an optional Data.
 */
using System;

namespace Enterprise.Models
{
    public class DiaDiferente
    {
        public int Oid { get; set; }
        public TipoDiaDiferente TipoOid { get; set; }
        public int CalendarioOid { get; set; }
        public string Nome { get; set; }
        public DateTime? Data { get; set; }
        public Calendario Calendario { get; set; }
    }
}
