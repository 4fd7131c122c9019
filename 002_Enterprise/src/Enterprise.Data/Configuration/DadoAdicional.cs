/*
 * Additional data tied to a Categoria and an Item, each held both as an oid and as a reference. It
 * carries a mask, decimal Minino and Maximo, a restriction text, a string value and a list of
 * Aditivo.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DadoAdicional
    {
        public IList<Aditivo> Aditivos { get; set; }
        public Categoria Categoria { get; set; }
        public int CategoriaOid { get; set; }
        public Item Item { get; set; }
        public int ItemOid { get; set; }
        public string Mascara { get; set; }
        public decimal Maximo { get; set; }
        public decimal Minino { get; set; }
        public int Oid { get; set; }
        public string Restricao { get; set; }
        public string Valor { get; set; }
    }
}
