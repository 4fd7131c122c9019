/*
 * Signer record with name, Cpf, contact data, Crc and its sequence number, linked by
 * OidPessoaJuridica and tagged with a Programa string; it has no behaviour.
 */
namespace Enterprise.Models
{
    public class MUSPEDCTBSignatario
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Crc { get; set; }
        public string NumeroSequenciaCrc { get; set; }
        public int OidPessoaJuridica { get; set; }
        public string Programa { get; set; }
    }
}
