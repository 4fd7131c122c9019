/*
 * Data holder with no logic. QuantidadeConferido is nullable while QuantidadeOriginal is not, so a
 * null count stays distinct from a count of zero.
 */
namespace Enterprise.Models
{
    public class ConfereSaidaComLote
    {
        public int NumeroItem { get; set; }
        public string LoteInterno { get; set; }
        public string Filial { get; set; }
        public int NumeroCarga { get; set; }
        public decimal? QuantidadeConferido { get; set; }
        public string Situacao { get; set; }
        public decimal QuantidadeOriginal { get; set; }
    }
}
