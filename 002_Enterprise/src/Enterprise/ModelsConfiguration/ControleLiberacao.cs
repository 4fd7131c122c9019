/*
 * Plain data class; ControleOld and Controle are separate strings and ControleOid is an int, and
 * nothing in the class compares or syncs them.
 */
using System;

namespace Enterprise.Models
{
    public class ControleLiberacao
    {
        public int Oid { get; set; }
        public int NumeroPedido { get; set; }
        public int ItemOid { get; set; }
        public int TipoLiberacao { get; set; }
        public string CodigoSenhaLiberacao { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int ControleOid { get; set; }
        public string ControleOld { get; set; }
        public string Controle { get; set; }
    }
}
