/*
 * Property-only record with text fields, integer keys for application, domain and list, and an
 * optional Tipo.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TpoIntegracao
    {
        public string DescricaoExtra { get; set; }
        public string InformacaoMU { get; set; }
        public string NomeInterno { get; set; }
        public int Oid { get; set; }
        public int OidAplicativo { get; set; }
        public int OidDominio { get; set; }
        public int OidLista { get; set; }
        public string Padrao { get; set; }
        public string Questao { get; set; }
        /// <summary>
        /// Nullable, unlike the other integer fields, so an absent value stays distinct from zero.
        /// </summary>
        public int? Tipo { get; set; }
    }
}
