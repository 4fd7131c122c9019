/*
 * Property-only class linking a Tpo and a TpoIntegracao, each held as an object and as an integer
 * key, plus a string Valor.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TpoInterferencia
    {
        public int Ident { get; set; }
        public int Oid { get; set; }
        public TPO Tpo { get; set; }
        public TpoIntegracao TpoIntegracao { get; set; }
        public int TpoIntegracaoOid { get; set; }
        public int TpoOid { get; set; }
        public string Valor { get; set; }
    }
}
