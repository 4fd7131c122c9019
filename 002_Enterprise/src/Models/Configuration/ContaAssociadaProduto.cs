/*
 * Data class linking a CodigoProduto to account, value-source and chart-of-accounts Oids and a TpO
 * string.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ContaAssociadaProduto
    {
        public string CodigoProduto { get; set; }
        public int ContaContabilOid { get; set; }
        public int FonteDoValorOid { get; set; }
        public int PlanoDeContasOid { get; set; }
        public string TpO { get; set; }
    }
}
