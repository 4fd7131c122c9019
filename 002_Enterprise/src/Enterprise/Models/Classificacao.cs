/*
 * Master-table row linking an optional item to an optional category by Oid.
 */
namespace Enterprise.Models
{
    public class Classificacao :BaseTabelaMasterEn
    {
        public int? ItemOid { get; set; }
        public Item Item { get; set; }
        public int? CategoriaOid { get; set; }
        public Categoria Categoria { get; set; }
    }
}
