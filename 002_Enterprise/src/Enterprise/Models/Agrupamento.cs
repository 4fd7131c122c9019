/*
 * Entity on BaseTabelaMasterEn linking an Item to GrupoOid and PapelOid, with optional decimal
 * Valor.
 */
namespace Enterprise.Models
{
    public class Agrupamento : BaseTabelaMasterEn
    {
        public int ItemOid { get; set; }
        public Item Item { get; set; }
        public int GrupoOid { get; set; }
        public int PapelOid { get; set; }
        public decimal? Valor { get; set; }
        public int Ident { get; set; }
    }
}
