/*
 * Data holder with no logic: an Oid key, two order numbers (NumeroOrdem, NumeroOrdemFiscal), Item,
 * Descricao and the Impoger string.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoForaEstoque
    {
        public string Descricao { get; set; }
        public string Impoger { get; set; }
        public string Item { get; set; }
        public int NumeroOrdem { get; set; }
        public int NumeroOrdemFiscal { get; set; }
        public int Oid { get; set; }
    }
}
