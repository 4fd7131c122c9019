/*
 * Item subclass whose DefinirClasseOid stamps the CaixaBancaria class id into ClasseOid; it also
 * carries a type and ItemOid.
 */
namespace Enterprise.Models
{
    public class CaixaBancaria : Item
    {  
        public TipoDeCaixaBancaria Tipo { get; set; }

        public int ItemOid { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.CaixaBancaria;
        }
    }
}
