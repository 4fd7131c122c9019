/*
 * Data holder with no logic: an integer Oid plus the Nome and Contato* strings, all of which stay
 * null until set.
 */
namespace Enterprise.Models
{
    public class ReinfR1000
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string ContatoCpf { get; set; }
        public string ContatoTelefone { get; set; }
        public string ContatoCelular { get; set; }
        public string ContatoEmail { get; set; }
        public string ContatoNome { get; set; }
    }
}
