/*
 * City item with a DDD string and nullable province link; DefinirClasseOid sets the Cidade class
 * id.
 */
namespace Enterprise.Models
{
    public class Cidade : Item
    {
        public string DDD { get; set; }
        public int? ProvinciaOid { get; set; }
        public Provincia Provincia { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Cidade;
        }
    }
}
