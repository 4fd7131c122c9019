/*
 * Property bag with no behavior that holds a start time, document, station and table names,
 * session and user oids, and a table oid kept as text.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ControleExclusividade
    {
        public DateTime DataInicio { get; set; }
        public string Documento { get; set; }
        public string NomeEstacao { get; set; }
        public string NomeTabela { get; set; }
        public int OidSessaoAplicativo { get; set; }
        public string OidTabela { get; set; }
        public int OidUsuario { get; set; }
    }
}
