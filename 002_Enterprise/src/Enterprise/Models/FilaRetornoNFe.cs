/*
 * NF-e return queue row with order number, a Guid held as a string, status, TipoES and update
 * time.
 */
using System;

namespace Enterprise.Models
{
    public class FilaRetornoNFe
    {
        public int NumeroOrdem { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public string Guid { get; set; }
        public string SituacaoNFe { get; set; }
        public string TipoES { get; set; }
    }
}
