/*
 * Minimal participant record: integer id, name and one combined CpfCnpj string.
 */
namespace Enterprise.Models
{
    public class MUSPEDCTBParticpante
    {
        public int IdParticipante { get; set; }
        public string Nome { get; set; }
        public string CpfCnpj { get; set; }
    }
}
