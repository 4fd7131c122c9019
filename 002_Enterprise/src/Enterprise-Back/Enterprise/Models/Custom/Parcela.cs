/*
 * One installment rule: keys for type, date base, shift and day type, an optional day count, a
 * payment form, an optional percentage and an optional order.
 */
namespace Enterprise.Models
{
    public class Parcela : BaseTabelaMasterEn
    {
        public int TipoOid { get; set; }

        public int DatabaseOid { get; set; }

        public int DeslocamentoOid { get; set; }

        public int TipoDeDiasOid { get; set; }

        public int? NumeroDeDias { get; set; }

        public int FormaDePagarOid { get; set; }

        public decimal? Percentual { get; set; }

        public int? Ordem { get; set; }
    }
}
