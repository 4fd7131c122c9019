/*
 * Holds an auditor's name, document and registration, an integer FinalidadeEscrituracao code and
 * an ScpCnpj string, keyed by Id, with no logic.
 */
namespace Enterprise.Models
{
    public class MUSPEDCTBDadosAdicionais
    {
        public int Id { get; set; }
        public string NomeAuditor { get; set; }
        public string CpfCnpjAuditor { get; set; }
        public string RegistroAuditor { get; set; }
        public int FinalidadeEscrituracao { get; set; }
        public string ScpCnpj { get; set; }
    }
}
