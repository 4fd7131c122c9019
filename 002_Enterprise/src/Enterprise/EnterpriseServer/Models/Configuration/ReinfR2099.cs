/*
 * Data holder with no logic: an integer Oid and four Responsavel* strings, each null until set.
 */
namespace Enterprise.Models
{
    public class ReinfR2099
    {
        public int Oid { get; set; }
        public string ResponsavelNome { get; set; }
        public string ResponsavelCpf { get; set; }
        public string ResponsavelTelefone { get; set; }
        public string ResponsavelEmail { get; set; }
    }
}
