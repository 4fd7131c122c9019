using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class Moeda : Item
    {
        public string Simbolo { get; set; }
        public int CasasDecimais { get; set; }
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Moeda;
        }
    }
}
