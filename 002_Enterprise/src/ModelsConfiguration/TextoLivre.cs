/*
 * Free Texto attached to a NumeroOrdem, NumeroOrdemFiscal and Item.
 */
using System;

namespace Enterprise.Models
{
    public class TextoLivre
    {
        public int NumeroOrdem { get; set; }
        public string Texto { get; set; }
        public int NumeroOrdemFiscal { get; set; }
        public int Item { get; set; }
    }
}
