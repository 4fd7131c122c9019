/*
 * Holds a commission value and payment day for one category Oid; no logic.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ComissaoProfissional
    {
        public int CategoriaOid { get; set; }
        public decimal Comissao { get; set; }
        public int DiaPagamento { get; set; }
    }
}
