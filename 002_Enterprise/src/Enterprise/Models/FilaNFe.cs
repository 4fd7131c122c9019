/*
 * NF-e submission queue row per order number, with branch, NF-e type, current and previous status,
 * send and processing times, and an estimated average time kept as text.
 */
using System;

namespace Enterprise.Models
{
    public class FilaNFe
    {
        public int NumeroOrdem { get; set; }
        public DateTime? DataHoraEnvio { get; set; }
        public DateTime? DataProcessamentoNFe { get; set; }
        public string CodigoFilial { get; set; }
        public string SituacaoAnterior { get; set; }
        public string SituacaoNFe { get; set; }
        public string TempoMedioEstimado { get; set; }
        public string TipoNFe { get; set; }
    }
}
