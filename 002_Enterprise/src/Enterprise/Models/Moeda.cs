using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class Moeda : Item
    {
        /// <summary>Símbolo do real, gravado nos campos de moeda em texto das tabelas legadas (ex.: LANCCHECAD.Moeda).</summary>
        public const string REAL = "R$";

        public string Simbolo { get; set; }
        public int CasasDecimais { get; set; }
        /// <summary>
        /// Sets ClasseOid to the ClassesMasterEn.Moeda value, stored as the enum's underlying int.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Moeda;
        }
    }
}
