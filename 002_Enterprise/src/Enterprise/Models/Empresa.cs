/*
 * Company with its Oid, code and name.
 */
namespace Enterprise.Models
{
    public class Empresa
    {
        public int Oid { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
