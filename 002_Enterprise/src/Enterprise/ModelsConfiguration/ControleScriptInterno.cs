/*
 * Plain data class: NomeInterno, an int Versao and a nullable ExecutadoEm.
 */
using System;

namespace Enterprise.Models
{
    public class ControleScriptInterno
    {
        public string NomeInterno { get; set; }
        public int Versao { get; set; }
        public DateTime? ExecutadoEm { get; set; }
    }
}
