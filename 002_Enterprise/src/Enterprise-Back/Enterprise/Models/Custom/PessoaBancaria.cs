/*
 * Item with a double Tipo and two int model references. Its ClasseOid is fixed at 138.
 */
namespace Enterprise.Models
{
    public class PessoaBancaria : Item
    {
        public double Tipo { get; set; }

        public int RModeloFicha { get; set; }

        public int RModeloDeCheque { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 138;
        }
    }
}
