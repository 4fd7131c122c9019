/*
 * Usage session that holds its SessaoAplicativo children. Inicio is required and Termino may be
 * null.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class SessaoDeUso
    {
        public DateTime Inicio { get; set; }
        public int Oid { get; set; }
        public IList<SessaoAplicativo> SessoesAplicativo { get; set; }
        public int Situacao { get; set; }
        public DateTime? Termino { get; set; }
    }
}
