/*
 * One application's session inside a SessaoDeUso. It points to the parent by SessaoDeUsoOid and by
 * the SessaoDeUso navigation.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class SessaoAplicativo
    {
        public string Estacao { get; set; }
        public string Executavel { get; set; }
        /// <summary>
        /// Inicio and Termino may both be null.
        /// </summary>
        public DateTime? Inicio { get; set; }
        public int Oid { get; set; }
        public int OidAplicativo { get; set; }
        public int OidUsuario { get; set; }
        public SessaoDeUso SessaoDeUso { get; set; }
        public int SessaoDeUsoOid { get; set; }
        public DateTime? Termino { get; set; }
    }
}
