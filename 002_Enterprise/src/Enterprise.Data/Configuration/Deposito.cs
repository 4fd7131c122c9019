/*
 * Warehouse data: code, name, postal address and phone fields, tax identifiers, the current
 * invoice number and a person oid. Every field is text except OidPessoa and
 * AceitaQuantidadeMinimaAmostra, which is a nullable flag that can stay unset.
 */
namespace Enterprise.Models
{
    public class Deposito
    {
        public string CodigoDeposito { get; set; }
        public string Nome { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string CEP { get; set; }
        public string CaixaPostal { get; set; }
        public string Telefone { get; set; }
        public string Telex { get; set; }
        public string CpfCnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public string NumeroNotaFiscalAtual { get; set; }
        public int OidPessoa { get; set; }
        public bool? AceitaQuantidadeMinimaAmostra { get; set; }
    }
}
