/*
 * System event entry: optional timestamp and session oid, station, system name, user, version and
 * free text; no key is declared here.
 */
using System;

namespace Enterprise.Models
{
    public class OcorrenciaSistema
    {
        public DateTime? DataHora { get; set; }
        public string Estacao { get; set; }
        public int? OidSessaoAplicativo { get; set; }
        public string Sistema { get; set; }
        public string Texto { get; set; }
        public string Usuario { get; set; }
        public string Versao { get; set; }
    }
}
