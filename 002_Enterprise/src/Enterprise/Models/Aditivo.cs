
/*
 * Entity on BaseTabelaMasterEn pairing an Item with a DadoAdicional, each by key and navigation,
 * with date-time, numeric and two text value slots.
 */
namespace Enterprise.Models
{
    public class Aditivo : BaseTabelaMasterEn
    {
        public int ItemOid { get; set; }
        public Item Item { get; set; }
        public int DadoAdicionalOid { get; set; }
        public DadoAdicional DadoAdicional { get; set; }
        public DateTime? ValorDataHora { get; set; }
        public double? ValorNumerico { get; set; }
        public string ValorTexto { get; set; }
        public string ValorTextoLongo { get; set; }
        public int Ident { get; set; }
    }
}
