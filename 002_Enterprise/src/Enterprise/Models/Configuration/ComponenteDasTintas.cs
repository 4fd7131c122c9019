/*
 * Data holder with no logic. AtualizadoEm, CodigoComponente, ExigeFundoLoc and Inativo are
 * nullable, so an unset value stays distinct from zero or false.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ComponenteDasTintas
    {
        public DateTime? AtualizadoEm { get; set; }
        public string CodigoColecaoExterno { get; set; }
        public int? CodigoComponente { get; set; }
        public string CodigoComponenteExterno { get; set; }
        public string CodigoComponenteExterno2 { get; set; }
        public bool? ExigeFundoLoc { get; set; }
        public bool? Inativo { get; set; }
        /// <summary>
        /// This is a plain bool, so it reads false when never set, whereas Inativo above can be
        /// null.
        /// </summary>
        public bool Indisponivel { get; set; }
        public string NomeComponente { get; set; }
        public int SistemaTintometrico { get; set; }
        public string TipoComponente { get; set; }
    }
}
