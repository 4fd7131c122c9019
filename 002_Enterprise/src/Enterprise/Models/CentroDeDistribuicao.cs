/*
 * Distribution centre with Oid, name and branch code.
 */
namespace Enterprise.Models
{
    public class CentroDeDistribuicao
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string Filial { get; set; }
    }
}
